/*
 * Adds the user-management actions to UsersList. OnInitialized looks up an optional email sender
 * once, and its result is passed to the add-user dialog. Each Show method fills MudBlazor dialog
 * parameters with the injected UserManager and the target user, waits for the dialog to close, and
 * invokes OnUserChanged only when the dialog was not cancelled. ConfirmEmail skips the dialog and
 * confirms the address directly.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MicroPlumberd.Services.Identity.ReadModels;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class UsersList
{
    /// <summary>
    /// Stays false when no IEmailSender is registered or when the registered sender's type name
    /// contains "NoOp".
    /// </summary>
    private bool _isEmailSenderConfigured;
    private IEmailSender? _emailSender;

    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Parameter]
    public EventCallback OnUserChanged { get; set; }

    [Inject]
    private RolesModel RolesModel { get; set; } = null!;

    [Inject]
    private UsersModel UsersModel { get; set; } = null!;

    [Inject]
    private RoleManager<Role> RoleManager { get; set; } = null!;

    [Inject]
    private UserManager<User> UserManager { get; set; } = null!;

    protected override void OnInitialized()
    {
        // GetService returns null when no sender is registered, whereas an [Inject] property would
        // throw for a missing service.
        _emailSender = ServiceProvider.GetService<IEmailSender>();
        
        if (_emailSender != null)
        {
            // The check is case-insensitive: a type named NoOpEmailSender counts as not
            // configured, while any name without "NoOp" counts as configured.
            _isEmailSenderConfigured = !_emailSender.GetType().Name.Contains("NoOp", StringComparison.OrdinalIgnoreCase);
        }
    }

    private async Task ShowAddUserDialog()
    {
        // ToList copies the role names from RolesModel when the dialog opens, so roles added later
        // are not offered until the dialog is reopened.
        var availableRoles = RolesModel.Items.Select(r => r.Name).ToList();
        
        var parameters = new DialogParameters<AddUserDialog>
        {
            { x => x.UserManager, UserManager },
            { x => x.EmailSender, _emailSender },
            { x => x.AvailableRoles, availableRoles },
            { x => x.IsEmailSenderConfigured, _isEmailSenderConfigured }
        };

        var options = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true };

        IDialogReference dialog = await DialogService.ShowAsync<AddUserDialog>("Add User", parameters, options);

        // Resolves when the dialog closes, so the parent is only told to refresh after a confirmed
        // change.
        var result = await dialog.Result;

        if (!result.Canceled)
        {
            await OnUserChanged.InvokeAsync();
        }
    }

    private async Task ShowRolesDialog(User user)
    {
        var availableRoles = RolesModel.Items.Select(r => r.Name).ToList();
        // Read from the store on every open, so the dialog starts from the roles that are actually
        // saved.
        var currentRoles = await UserManager.GetRolesAsync(user);

        var parameters = new DialogParameters<ManageUserRolesDialog>
        {
            { x => x.UserManager, UserManager },
            { x => x.User, user },
            { x => x.AvailableRoles, availableRoles },
            { x => x.CurrentRoles, currentRoles }
        };

        IDialogReference dialog = await DialogService.ShowAsync<ManageUserRolesDialog>($"Manage Roles for {user.Email}", parameters);

        var result = await dialog.Result;

        if (!result.Canceled)
        {
            await OnUserChanged.InvokeAsync();
        }
    }

    private async Task ShowResetPasswordDialog(User user)
    {
        var parameters = new DialogParameters<ResetPasswordDialog>
        {
            { x => x.UserManager, UserManager },
            { x => x.User, user }
        };

        IDialogReference dialog = await DialogService.ShowAsync<ResetPasswordDialog>($"Reset Password for {user.Email}", parameters);

        var result = await dialog.Result;

        if (!result.Canceled)
        {
            await OnUserChanged.InvokeAsync();
        }
    }

    private async Task ShowDeleteDialog(User user)
    {
        var parameters = new DialogParameters<DeleteUserDialog>
        {
            { x => x.UserManager, UserManager },
            { x => x.User, user }
        };

        IDialogReference dialog = await DialogService.ShowAsync<DeleteUserDialog>("Delete User", parameters);

        var result = await dialog.Result;

        if (!result.Canceled)
        {
            await OnUserChanged.InvokeAsync();
        }
    }

    private async Task ConfirmEmail(User user)
    {
        // Creating a confirmation token and consuming it at once marks the email as confirmed
        // without sending any mail. If this fails, nothing is thrown and OnUserChanged is not
        // invoked.
        var token = await UserManager.GenerateEmailConfirmationTokenAsync(user);
        var result = await UserManager.ConfirmEmailAsync(user, token);

        if (result.Succeeded)
        {
            await OnUserChanged.InvokeAsync();
        }
    }
}
