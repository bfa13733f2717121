/*
 * Renders a MudBlazor dialog with one role-name field and Cancel/Create buttons, building its
 * markup in code through RenderTreeBuilder. Typing updates _roleName through the field's
 * ValueChanged callback. Create runs Submit, which checks the name and asks the supplied
 * RoleManager to create the role. On success the dialog closes with the new Role as its Ok result;
 * otherwise it stays open and shows _errorMessage. _isSubmitting is set for the duration of the
 * create call, so the button is disabled and relabelled and a second click cannot send another
 * request.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public class AddRoleDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog; Cancel and Close on it end the dialog and pass
    /// the result back to the code that opened it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    
    [Parameter] public RoleManager<Role> RoleManager { get; set; } = null!;

    private string _roleName = string.Empty;
    private bool _isSubmitting;
    private string? _errorMessage;

    /// <summary>
    /// Each sequence number stays fixed to its place in the source so the renderer can diff one
    /// render against the next; the alert is emitted only while _errorMessage is non-empty.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudTextField<string>>(5);
                stack.AddComponentParameter(6, "Label", "Role Name");
                stack.AddComponentParameter(7, "Required", true);
                stack.AddComponentParameter(8, "Variant", Variant.Outlined);
                stack.AddComponentParameter(9, "Value", _roleName);
                stack.AddComponentParameter(10, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _roleName = value));
                stack.CloseComponent();

                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    stack.OpenComponent<MudAlert>(11);
                    stack.AddComponentParameter(12, "Severity", Severity.Error);
                    stack.AddAttribute(13, "ChildContent", (RenderFragment)(alert => alert.AddContent(14, _errorMessage)));
                    stack.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(15, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(16);
            actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(18, "ChildContent", (RenderFragment)(button => button.AddContent(19, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(21);
            actions.AddComponentParameter(22, "Color", Color.Primary);
            actions.AddComponentParameter(23, "Variant", Variant.Filled);
            actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddComponentParameter(25, "Disabled", _isSubmitting);
            actions.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, _isSubmitting ? "Creating..." : "Create")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task Submit()
    {
        // A blank or whitespace-only name stops here without calling RoleManager, and the dialog
        // stays open showing the message.
        if (string.IsNullOrWhiteSpace(_roleName))
        {
            _errorMessage = "Role name is required";
            return;
        }

        _isSubmitting = true;
        _errorMessage = null;

        try
        {
            var role = new Role { Name = _roleName };
            var result = await RoleManager.CreateAsync(role);

            if (result.Succeeded)
            {
                MudDialog.Close(DialogResult.Ok(role));
            }
            else
            {
                // Identity errors are joined into one line, e.g. two errors "A" and "B" are shown
                // as "A, B".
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
