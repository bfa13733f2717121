/*
 * Sets a new password for one user from a dialog with a password field and a confirmation field.
 * Each field writes its edits into _newPassword or _confirmPassword. Submit checks them, resets
 * the password through UserManager and closes with a true result on success. Validation messages,
 * Identity errors and exception messages all land in _errorMessage, which renders as an alert
 * below the fields. _isSubmitting disables the reset button and changes its caption while the call
 * runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using MudBlazor;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class ResetPasswordDialog : ComponentBase
{
    /// <summary>
    /// Builds both fields the same way, each bound to its own field through ValueChanged with this
    /// as receiver, so every edit re-renders the dialog.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudStack>(2);
            __builder2.AddComponentParameter(3, "Spacing", 3);
            __builder2.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::MudBlazor.MudTextField<string>>(5);
                __builder3.AddComponentParameter(6, "Label", "New Password");
                __builder3.AddComponentParameter(7, "Required", true);
                // Only masks what is displayed; the typed text is still held as a plain string in
                // _newPassword.
                __builder3.AddComponentParameter(8, "InputType", InputType.Password);
                __builder3.AddComponentParameter(9, "Variant", Variant.Outlined);
                __builder3.AddComponentParameter(10, "Value", _newPassword);
                __builder3.AddComponentParameter(11, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => _newPassword = value));
                __builder3.CloseComponent();
                __builder3.OpenComponent<global::MudBlazor.MudTextField<string>>(12);
                __builder3.AddComponentParameter(13, "Label", "Confirm Password");
                __builder3.AddComponentParameter(14, "Required", true);
                __builder3.AddComponentParameter(15, "InputType", InputType.Password);
                __builder3.AddComponentParameter(16, "Variant", Variant.Outlined);
                __builder3.AddComponentParameter(17, "Value", _confirmPassword);
                __builder3.AddComponentParameter(18, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => _confirmPassword = value));
                __builder3.CloseComponent();
                // Shows the latest validation, Identity or exception message; each new reset
                // attempt clears it first.
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    __builder3.OpenComponent<global::MudBlazor.MudAlert>(19);
                    __builder3.AddComponentParameter(20, "Severity", Severity.Error);
                    __builder3.AddAttribute(21, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(22, _errorMessage);
                    }
                    ));
                    __builder3.CloseComponent();
                }
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(23, "DialogActions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudButton>(24);
            __builder2.AddComponentParameter(25, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel));
            __builder2.AddAttribute(26, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(27, "Cancel");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(28, "\n        ");
            __builder2.OpenComponent<global::MudBlazor.MudButton>(29);
            __builder2.AddComponentParameter(30, "Color", Color.Primary);
            __builder2.AddComponentParameter(31, "Variant", Variant.Filled);
            __builder2.AddComponentParameter(32, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Submit));
            // Disabled while a reset is awaited, so repeated clicks cannot start overlapping
            // resets.
            __builder2.AddComponentParameter(33, "Disabled", _isSubmitting);
            __builder2.AddAttribute(34, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.AddContent(35, _isSubmitting ? "Resetting..." : "Reset Password");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Flow: check that a password is given and both entries match, then generate a reset token and
    /// apply it right away. No emailed link is needed because the admin already holds the
    /// UserManager.
    /// </summary>
    private async Task Submit()
    {
        // Only the first entry is checked for blank input. A blank or null confirmation then fails
        // the mismatch check, for example "abc" against null.
        if (string.IsNullOrWhiteSpace(_newPassword))
        {
            _errorMessage = "Password is required";
            return;
        }

        // Ordinal comparison of the two entries.
        if (_newPassword != _confirmPassword)
        {
            _errorMessage = "Passwords do not match";
            return;
        }

        // Set only after both checks pass, so a validation failure leaves the button enabled.
        _isSubmitting = true;
        _errorMessage = null;
        try
        {
            // The token is used at once for the same User object. Password rules configured in
            // Identity are enforced inside ResetPasswordAsync and come back as errors in the
            // result; none are checked here.
            var token = await UserManager.GeneratePasswordResetTokenAsync(User);
            var result = await UserManager.ResetPasswordAsync(User, token, _newPassword);
            if (!result.Succeeded)
            {
                // If two password validators fail, both descriptions appear in one alert,
                // separated by a comma.
                _errorMessage = string.Join(", ", result.Errors.Select(e => e.Description));
                return;
            }

            // The caller receives only true, not the user, as the sign that the reset succeeded.
            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            // An exception from token generation or the reset shows its message instead of leaving
            // the click handler.
            _errorMessage = ex.Message;
        }
        finally
        {
            // Runs on every exit from the try, including the failed-result return.
            _isSubmitting = false;
        }
    }
}
