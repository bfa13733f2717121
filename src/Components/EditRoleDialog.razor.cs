namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class EditRoleDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter] public RoleManager<Role> RoleManager { get; set; } = null!;
    [Parameter] public Role Role { get; set; } = null!;

    private string _roleName = string.Empty;
    private bool _isSubmitting;
    private string? _errorMessage;

    /// <summary>
    /// Copies the name into a local buffer so typing does not change Role until Submit runs.
    /// </summary>
    protected override void OnInitialized()
    {
        _roleName = Role.Name ?? string.Empty;
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task Submit()
    {
        // Whitespace-only names are rejected here before the store is called.
        if (string.IsNullOrWhiteSpace(_roleName))
        {
            _errorMessage = "Role name is required";
            return;
        }

        _isSubmitting = true;
        _errorMessage = null;

        try
        {
            // Role is changed in place before UpdateAsync; if the update fails, the caller's
            // instance still carries the new name.
            Role.Name = _roleName;
            var result = await RoleManager.UpdateAsync(Role);

            if (result.Succeeded)
            {
                // Returns the same Role instance so the caller can refresh its list entry.
                MudDialog.Close(DialogResult.Ok(Role));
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
