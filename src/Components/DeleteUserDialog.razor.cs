/*
 * Asks the user to confirm deleting one identity user and, on confirmation, deletes it through the
 * supplied UserManager. BuildRenderTree draws the MudBlazor dialog by hand from _isSubmitting and
 * _errorMessage, which Submit sets; Blazor re-renders around the async handler so the button state
 * and any error appear. Success closes the dialog with a true result, while a failed result or an
 * exception keeps it open with the reason shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using MudBlazor;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public class DeleteUserDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the MudBlazor dialog host as a cascading value; Cancel and Submit end the dialog
    /// through it.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public UserManager<User> UserManager { get; set; } = default!;

    /// <summary>
    /// Passed as is to DeleteAsync with no lookup beforehand; Email is only displayed.
    /// </summary>
    [Parameter]
    public User User { get; set; } = default!;

    private bool _isSubmitting;
    private string? _errorMessage;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 2);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(5);
                stack.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(7, "Are you sure you want to delete user ");
                    text.OpenElement(8, "strong");
                    text.AddContent(9, User.Email);
                    text.CloseElement();
                    text.AddContent(10, "?");
                }));
                stack.CloseComponent();

                stack.OpenComponent<MudAlert>(12);
                stack.AddComponentParameter(13, "Severity", Severity.Warning);
                stack.AddAttribute(14, "ChildContent", (RenderFragment)(alert => alert.AddContent(15, "This action cannot be undone.")));
                stack.CloseComponent();

                // The error alert appears only after a failed Submit and disappears once the next
                // attempt clears the message.
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    stack.OpenComponent<MudAlert>(16);
                    stack.AddComponentParameter(17, "Severity", Severity.Error);
                    stack.AddAttribute(18, "ChildContent", (RenderFragment)(alert => alert.AddContent(19, _errorMessage)));
                    stack.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(20, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(21);
            actions.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(23, "ChildContent", (RenderFragment)(button => button.AddContent(24, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(26);
            actions.AddComponentParameter(27, "Color", Color.Error);
            actions.AddComponentParameter(28, "Variant", Variant.Filled);
            actions.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            // Bound to _isSubmitting, which stays true from the start of Submit to its finally
            // block, so clicks during the delete hit a disabled button.
            actions.AddComponentParameter(30, "Disabled", _isSubmitting);
            actions.AddAttribute(31, "ChildContent", (RenderFragment)(button => button.AddContent(32, _isSubmitting ? "Deleting..." : "Delete")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task Submit()
    {
        _isSubmitting = true;
        // Clearing first hides any earlier error while the new attempt runs.
        _errorMessage = null;

        try
        {
            var result = await UserManager.DeleteAsync(User);

            if (!result.Succeeded)
            {
                // Identity errors are joined by comma and space, so two descriptions A and B
                // display as A, B.
                _errorMessage = string.Join(", ", result.Errors.Select(e => e.Description));
                return;
            }

            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            // Any exception is shown by its message instead of escaping the handler.
            _errorMessage = ex.Message;
        }
        finally
        {
            // Runs after the early return too, so Delete becomes usable again whenever the dialog
            // stays open.
            _isSubmitting = false;
        }
    }
}
