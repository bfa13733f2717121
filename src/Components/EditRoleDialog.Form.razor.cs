/*
 * Edits one role's name in a MudDialog and saves it through RoleManager. The text field writes
 * every edit into _roleName, and Save runs Submit. Submit reloads the role by Role.Id, assigns the
 * new name, calls UpdateAsync and closes the dialog with the updated role. A failure from
 * validation, lookup, update or an exception goes into _errorMessage, which shows as an alert
 * under the field. _isSubmitting disables Save and changes its caption while the call runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using MudBlazor;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class EditRoleDialog : ComponentBase
{
    /// <summary>
    /// Lays out two fragments: DialogContent holds the field and the optional alert, and
    /// DialogActions holds Cancel and Save. Each integer is the Blazor sequence number the renderer
    /// uses to match frames between renders, so it must stay tied to its position.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudStack>(2);
            __builder2.AddComponentParameter(3, "Spacing", 3);
            __builder2.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudTextField<string>>(5);
                __builder3.AddComponentParameter(6, "Label", "Role Name");
                __builder3.AddComponentParameter(7, "Required", true);
                __builder3.AddComponentParameter(8, "Variant", Variant.Outlined);
                __builder3.AddComponentParameter(9, "Value", _roleName);
                // Creating the callback with this as receiver makes the component re-render after
                // each edit, which keeps the field and _roleName in step.
                __builder3.AddComponentParameter(10, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => _roleName = value));
                __builder3.CloseComponent();
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    __builder3.OpenComponent<global::MudBlazor.MudAlert>(11);
                    __builder3.AddComponentParameter(12, "Severity", Severity.Error);
                    __builder3.AddAttribute(13, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(14, _errorMessage);
                    }
                    ));
                    __builder3.CloseComponent();
                }
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(15, "DialogActions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudButton>(16);
            __builder2.AddComponentParameter(17, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel));
            __builder2.AddAttribute(18, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(19, "Cancel");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(20, "\n        ");
            __builder2.OpenComponent<global::MudBlazor.MudButton>(21);
            __builder2.AddComponentParameter(22, "Color", Color.Primary);
            __builder2.AddComponentParameter(23, "Variant", Variant.Filled);
            __builder2.AddComponentParameter(24, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Submit));
            // Save is disabled while _isSubmitting is true, so a second click cannot start another
            // update while one is still awaited.
            __builder2.AddComponentParameter(25, "Disabled", _isSubmitting);
            __builder2.AddAttribute(26, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(27, _isSubmitting ? "Saving..." : "Save");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    private async Task Submit()
    {
        // Whitespace-only input is rejected here, before any store call. The name is not trimmed,
        // so leading or trailing spaces are saved as typed.
        if (string.IsNullOrWhiteSpace(_roleName))
        {
            _errorMessage = "Role name is required";
            return;
        }

        _isSubmitting = true;
        _errorMessage = null;
        try
        {
            // Works on a freshly loaded copy rather than on the Role parameter; null means no role
            // with that Id exists any more.
            var role = await RoleManager.FindByIdAsync(Role.Id);
            if (role == null)
            {
                _errorMessage = "Role not found";
                return;
            }

            role.Name = _roleName;
            var result = await RoleManager.UpdateAsync(role);
            if (!result.Succeeded)
            {
                // Two IdentityErrors with descriptions A and B show as "A, B" in one alert.
                _errorMessage = string.Join(", ", result.Errors.Select(e => e.Description));
                return;
            }

            MudDialog.Close(DialogResult.Ok(role));
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            // Also runs after the early returns, so Save is enabled again whenever the dialog
            // stays open for a retry.
            _isSubmitting = false;
        }
    }
}
