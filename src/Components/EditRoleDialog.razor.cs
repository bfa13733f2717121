/*
 * Holds the state for editing an existing role's name in a dialog; OnInitialized copies the role's
 * current name, or an empty string when it is null.
 */
namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class EditRoleDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter] public RoleManager<Role> RoleManager { get; set; } = null!;
    [Parameter] public Role Role { get; set; } = null!;

    private string _roleName = string.Empty;
    private bool _isSubmitting;
    private string? _errorMessage;

    protected override void OnInitialized()
    {
        _roleName = Role.Name ?? string.Empty;
    }

    private void Cancel() => MudDialog.Cancel();
}
