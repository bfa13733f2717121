/*
 * Opens MudBlazor dialogs that add, edit or delete roles, handing each the injected RoleManager
 * and, for edit and delete, the chosen role. Each handler waits until its dialog closes and raises
 * OnRoleChanged only when the dialog was not cancelled, so the parent can refresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using MicroPlumberd.Services.Identity.ReadModels;
using MudBlazor;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class RolesList
{
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private RolesModel RolesModel { get; set; } = null!;
    [Inject] private RoleManager<Role> RoleManager { get; set; } = null!;

    /// <summary>
    /// Raised after any confirmed dialog; an unbound callback makes InvokeAsync complete without
    /// effect.
    /// </summary>
    [Parameter] public EventCallback OnRoleChanged { get; set; }

    private async Task ShowAddRoleDialog()
    {
        // The lambda selects the dialog property the value is assigned to, so renaming a dialog
        // property breaks this at compile time.
        var parameters = new DialogParameters<AddRoleDialog>
        {
            { x => x.RoleManager, RoleManager }
        };

        var dialog = await DialogService.ShowAsync<AddRoleDialog>("Add Role", parameters);
        // Suspends this handler until the dialog closes.
        var result = await dialog.Result;
        
        // A cancelled dialog means nothing changed, so the parent is not notified.
        if (!result!.Canceled)
        {
            await OnRoleChanged.InvokeAsync();
        }
    }

    private async Task ShowEditDialog(Role role)
    {
        var parameters = new DialogParameters<EditRoleDialog>
        {
            { x => x.RoleManager, RoleManager },
            { x => x.Role, role }
        };

        var dialog = await DialogService.ShowAsync<EditRoleDialog>("Edit Role", parameters);
        var result = await dialog.Result;
        
        if (!result!.Canceled)
        {
            await OnRoleChanged.InvokeAsync();
        }
    }

    private async Task ShowDeleteDialog(Role role)
    {
        var parameters = new DialogParameters<DeleteRoleDialog>
        {
            { x => x.RoleManager, RoleManager },
            { x => x.Role, role }
        };

        var dialog = await DialogService.ShowAsync<DeleteRoleDialog>("Delete Role", parameters);
        var result = await dialog.Result;
        
        if (!result!.Canceled)
        {
            await OnRoleChanged.InvokeAsync();
        }
    }
}
