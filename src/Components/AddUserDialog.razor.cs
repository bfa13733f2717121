/*
 * Collects the details for a new account in a MudBlazor dialog and creates it through the supplied
 * UserManager. Each input writes back into a private field through its ValueChanged callback, and
 * the password field and Email Confirmed checkbox follow the invitation choice on the next render.
 * Submit validates the fields, creates the user with or without a password, assigns any ticked
 * roles, and, for an invitation, emails a link to Account/SetPassword that carries a password
 * reset token. Success closes the dialog with the new User as its Ok result; any failure keeps it
 * open and shows the error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using MudBlazor;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class AddUserDialog : ComponentBase
{
    /// <summary>
    /// Cascaded from the surrounding MudBlazor dialog; Cancel and Submit end the dialog through it.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public UserManager<User> UserManager { get; set; } = default!;

    [Parameter]
    public IEmailSender? EmailSender { get; set; }

    /// <summary>
    /// Decides which form is shown: when true, the invitation checkbox appears and the password
    /// field is hidden while it is ticked; when false, a mandatory password field is always shown.
    /// </summary>
    [Parameter]
    public bool IsEmailSenderConfigured { get; set; }

    /// <summary>
    /// Role names offered as checkboxes; when the list is empty, neither the Roles heading nor any
    /// checkbox is rendered.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string> AvailableRoles { get; set; } = Array.Empty<string>();

    private string _email = string.Empty;
    /// <summary>
    /// Starts as null; an untouched Username field, or one typed into and cleared, falls back to
    /// the email in Submit.
    /// </summary>
    private string _userName = null!;
    private string _password = string.Empty;
    private bool _emailConfirmed = true;
    /// <summary>
    /// Starts true when an email sender is configured (see OnInitialized). Otherwise it stays
    /// false, and the dialog always asks for a password.
    /// </summary>
    private bool _sendInvitationEmail;
    private bool _isSubmitting;
    private string? _errorMessage;
    /// <summary>
    /// Names of the ticked roles, kept by ToggleRole. Because this is a set, ticking the same role
    /// twice keeps one entry; these names are passed to AddToRolesAsync after the user is created.
    /// </summary>
    private HashSet<string> _selectedRoles = new();

    /// <summary>
    /// Used only for BaseUri when the invitation link is built.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Runs once before the first render, so the invitation defaults to on exactly when a sender is
    /// configured; later changes to the parameter do not reset it.
    /// </summary>
    protected override void OnInitialized() => _sendInvitationEmail = IsEmailSenderConfigured;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudTextField<string>>(5);
                stack.AddComponentParameter(6, "Label", "Email");
                stack.AddComponentParameter(7, "Required", true);
                stack.AddComponentParameter(8, "InputType", InputType.Email);
                stack.AddComponentParameter(9, "Variant", Variant.Outlined);
                stack.AddComponentParameter(10, "Value", _email);
                stack.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _email = value));
                stack.CloseComponent();

                stack.OpenComponent<MudTextField<string>>(13);
                stack.AddComponentParameter(14, "Label", "Username");
                stack.AddComponentParameter(15, "HelperText", "Optional, defaults to email");
                stack.AddComponentParameter(16, "Variant", Variant.Outlined);
                stack.AddComponentParameter(17, "Value", _userName);
                stack.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _userName = value));
                stack.CloseComponent();

                if (IsEmailSenderConfigured)
                {
                    stack.OpenComponent<MudCheckBox<bool>>(19);
                    stack.AddComponentParameter(20, "Label", "Send invitation email");
                    stack.AddComponentParameter(21, "Color", Color.Primary);
                    stack.AddComponentParameter(22, "Value", _sendInvitationEmail);
                    stack.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _sendInvitationEmail = value));
                    stack.CloseComponent();

                    // Unticking the invitation brings the password field back on the next render;
                    // the text already held in _password is kept while the field is hidden.
                    if (!_sendInvitationEmail)
                    {
                        stack.OpenComponent<MudTextField<string>>(24);
                        stack.AddComponentParameter(25, "Label", "Password");
                        stack.AddComponentParameter(26, "Required", true);
                        stack.AddComponentParameter(27, "InputType", InputType.Password);
                        stack.AddComponentParameter(28, "Variant", Variant.Outlined);
                        stack.AddComponentParameter(29, "Value", _password);
                        stack.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _password = value));
                        stack.CloseComponent();
                    }
                }
                else
                {
                    stack.OpenComponent<MudTextField<string>>(31);
                    stack.AddComponentParameter(32, "Label", "Password");
                    stack.AddComponentParameter(33, "Required", true);
                    stack.AddComponentParameter(34, "InputType", InputType.Password);
                    stack.AddComponentParameter(35, "Variant", Variant.Outlined);
                    stack.AddComponentParameter(36, "HelperText", "Email sender not configured - password required");
                    stack.AddComponentParameter(37, "Value", _password);
                    stack.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _password = value));
                    stack.CloseComponent();
                }

                stack.OpenComponent<MudCheckBox<bool>>(39);
                stack.AddComponentParameter(40, "Label", "Email Confirmed");
                stack.AddComponentParameter(41, "Color", Color.Primary);
                // Disabled while an invitation is chosen, because Submit then sets EmailConfirmed
                // to false whatever this box says.
                stack.AddComponentParameter(42, "Disabled", _sendInvitationEmail);
                stack.AddComponentParameter(43, "Value", _emailConfirmed);
                stack.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _emailConfirmed = value));
                stack.CloseComponent();

                if (AvailableRoles.Any())
                {
                    stack.OpenComponent<MudText>(45);
                    stack.AddComponentParameter(46, "Typo", Typo.subtitle2);
                    stack.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "Roles")));
                    stack.CloseComponent();

                    // Each checkbox captures its own role in the closure, so ToggleRole receives
                    // the role of the box that changed; Value is recomputed from _selectedRoles on
                    // every render.
                    foreach (var role in AvailableRoles)
                    {
                        stack.OpenComponent<MudCheckBox<bool>>(49);
                        stack.AddComponentParameter(50, "Value", _selectedRoles.Contains(role));
                        stack.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => ToggleRole(role, v)));
                        stack.AddComponentParameter(52, "Label", role);
                        stack.AddComponentParameter(53, "Color", Color.Primary);
                        stack.CloseComponent();
                    }
                }

                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    stack.OpenComponent<MudAlert>(54);
                    stack.AddComponentParameter(55, "Severity", Severity.Error);
                    stack.AddAttribute(56, "ChildContent", (RenderFragment)(alert => alert.AddContent(57, _errorMessage)));
                    stack.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(58, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(59);
            actions.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(61, "ChildContent", (RenderFragment)(button => button.AddContent(62, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(64);
            actions.AddComponentParameter(65, "Color", Color.Primary);
            actions.AddComponentParameter(66, "Variant", Variant.Filled);
            actions.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            // Disabled while Submit is awaiting, so a second click cannot start another create
            // from the same form.
            actions.AddComponentParameter(68, "Disabled", _isSubmitting);
            actions.AddAttribute(69, "ChildContent", (RenderFragment)(button => button.AddContent(70, _isSubmitting ? "Creating..." : "Create")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adding a role that is already present, or removing one that is absent, leaves the HashSet
    /// unchanged.
    /// </summary>
    private void ToggleRole(string role, bool isSelected)
    {
        if (isSelected)
            _selectedRoles.Add(role);
        else
            _selectedRoles.Remove(role);
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task Submit()
    {
        // Only emptiness is checked here; any other rejection comes back from UserManager as
        // result.Errors below.
        if (string.IsNullOrWhiteSpace(_email))
        {
            _errorMessage = "Email is required";
            return;
        }

        // The password is demanded only when no invitation is chosen, which is always the case
        // with no sender configured.
        if (!_sendInvitationEmail && string.IsNullOrWhiteSpace(_password))
        {
            _errorMessage = "Password is required";
            return;
        }

        _isSubmitting = true;
        _errorMessage = null;

        try
        {
            // UserName falls back to the email when it is blank. EmailConfirmed is true only with
            // no invitation and the box ticked: for example, invitation off with the box ticked
            // gives true, and invitation on gives false whatever the box says.
            var user = new User
            {
                Email = _email,
                UserName = string.IsNullOrWhiteSpace(_userName) ? _email : _userName,
                EmailConfirmed = !_sendInvitationEmail && _emailConfirmed
            };

            IdentityResult result;
            // The invitation path creates the account without a password, and the reset token sent
            // below lets the user set one. Otherwise _password, already checked as non-blank, is
            // passed to CreateAsync.
            if (_sendInvitationEmail && IsEmailSenderConfigured)
            {
                result = await UserManager.CreateAsync(user);
            }
            else
            {
                result = await UserManager.CreateAsync(user, _password);
            }

            // A failed create leaves nothing to undo, so this branch only reports the joined error
            // descriptions.
            if (!result.Succeeded)
            {
                _errorMessage = string.Join(", ", result.Errors.Select(e => e.Description));
                return;
            }

            // Roles are assigned only after the account exists, because AddToRolesAsync works on
            // the created user.
            if (_selectedRoles.Any())
            {
                // A refused assignment removes the new account again and leaves the dialog open
                // with the error, so Create can be tried again.
                var rolesResult = await UserManager.AddToRolesAsync(user, _selectedRoles);
                if (!rolesResult.Succeeded)
                {
                    await UserManager.DeleteAsync(user);
                    _errorMessage = string.Join(", ", rolesResult.Errors.Select(e => e.Description));
                    return;
                }
            }

            if (_sendInvitationEmail && IsEmailSenderConfigured && EmailSender is not null)
            {
                var token = await UserManager.GeneratePasswordResetTokenAsync(user);
                // The token is URL-encoded before it goes into the query string, because it may
                // contain characters that are not safe there.
                var encodedToken = System.Net.WebUtility.UrlEncode(token);
                // The link is absolute from the app's base address, so it works from a mail client.
                var callbackUrl = $"{NavigationManager.BaseUri}Account/SetPassword?email={System.Net.WebUtility.UrlEncode(user.Email)}&token={encodedToken}";
                try
                {
                    await EmailSender.SendEmailAsync(user.Email, "You've been invited",
                        $"An account has been created for you. Please <a href='{callbackUrl}'>click here to set your password</a>.");
                }
                catch
                {
                    // A failed mail removes the new account again, so Create can be tried again.
                    await UserManager.DeleteAsync(user);
                    // Rethrowing after the delete passes the mail error to the outer catch, which
                    // shows its message instead of closing the dialog.
                    throw;
                }
            }

            // Reached only after creation and, where chosen, sending the email. If sending fails,
            // the account is removed again and the dialog stays open.
            MudDialog.Close(DialogResult.Ok(user));
        }
        catch (Exception ex)
        {
            // Exceptions from any step, including the create calls and the rethrown mail failure,
            // end up as the shown message, and the dialog stays open.
            _errorMessage = ex.Message;
        }
        finally
        {
            // Runs on every exit from the try, including the early returns after failed results,
            // so the Create button is enabled again.
            _isSubmitting = false;
        }
    }
}
