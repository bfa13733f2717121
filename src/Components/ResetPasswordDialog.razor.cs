/*
 * Holds the state of a dialog for setting a new password on a given user; Cancel ends the dialog
 * through the cascaded MudBlazor instance.
 */
namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class ResetPasswordDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter] public UserManager<User> UserManager { get; set; } = null!;
    [Parameter] public User User { get; set; } = null!;

    private string _newPassword = string.Empty;
    private string _confirmPassword = string.Empty;
    private bool _isSubmitting;
    private string? _errorMessage;

    private void Cancel() => MudDialog.Cancel();
}
