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

    /// <summary>
    /// Flow: check that both entries match, then generate a reset token and apply it right away. No
    /// emailed link is needed because the admin already holds the UserManager.
    /// </summary>
    private async Task Submit()
    {
        // Ordinal comparison; two empty entries pass this check and are left to the password
        // validators.
        if (_newPassword != _confirmPassword)
        {
            _errorMessage = "Passwords do not match";
            return;
        }

        _isSubmitting = true;
        _errorMessage = null;

        try
        {
            // The token is consumed at once, so it never leaves this method.
            var token = await UserManager.GeneratePasswordResetTokenAsync(User);
            var result = await UserManager.ResetPasswordAsync(User, token, _newPassword);

            if (result.Succeeded)
            {
                MudDialog.Close(DialogResult.Ok(true));
            }
            else
            {
                // Joins every Identity error, for example "Passwords must have at least one digit,
                // Passwords must have at least one uppercase".
                _errorMessage = string.Join(", ", result.Errors.Select(e => e.Description));
            }
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            // Re-enables the submit button on success, failure or exception.
            _isSubmitting = false;
        }
    }
}
