namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class AddUserDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter] public UserManager<User> UserManager { get; set; } = null!;
    [Parameter] public RoleManager<Role> RoleManager { get; set; } = null!;

    private string _email = string.Empty;
    private string _userName = string.Empty;
    private string _passwordHash = string.Empty;
    private bool _isSubmitting;
    private string? _errorMessage;

    private void Cancel() => MudDialog.Cancel();

    private async Task Submit()
    {
        // All three fields must be non-blank; other password rules are left to CreateAsync.
        if (string.IsNullOrWhiteSpace(_email) || 
            string.IsNullOrWhiteSpace(_userName) || 
            string.IsNullOrWhiteSpace(_passwordHash))
        {
            _errorMessage = "Email, username, and password are required";
            return;
        }

        _isSubmitting = true;
        _errorMessage = null;

        try
        {
            // EmailConfirmed is set so an admin-created account can sign in without confirming its
            // email.
            var user = new User
            {
                Email = _email,
                UserName = _userName,
                EmailConfirmed = true,
            };

            // _passwordHash holds the plain password typed into the dialog; CreateAsync hashes it.
            var result = await UserManager.CreateAsync(user, _passwordHash);

            if (result.Succeeded)
            {
                MudDialog.Close(DialogResult.Ok(user));
            }
            else
            {
                _errorMessage = string.Join(", ", result.Errors.Select(e => e.Description));
            }
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            _isSubmitting = false;
        }
    }
}
