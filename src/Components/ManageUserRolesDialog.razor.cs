/*
 * Shows one checkbox per available role for a single user and applies the differences through
 * UserManager. OnInitialized seeds _selectedRoles from CurrentRoles, and ToggleRole keeps that set
 * in step with the checkboxes. Submit reloads the user's stored roles, removes those no longer
 * selected, adds the newly selected ones and closes with true. Errors and exceptions appear in an
 * alert and leave the dialog open, while _isSubmitting disables Save.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using MudBlazor;

namespace MicroPlumberd.Services.Identity.Blazor.Components;

public class ManageUserRolesDialog : ComponentBase
{
    /// <summary>
    /// MudBlazor's dialog host supplies this as a cascading value; Cancel and Submit both close the
    /// dialog through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public UserManager<User> UserManager { get; set; } = null!;
    [Parameter] public User User { get; set; } = null!;
    /// <summary>
    /// AvailableRoles decides which checkboxes appear. CurrentRoles only seeds the initial ticks,
    /// and Submit does not compare against it.
    /// </summary>
    [Parameter] public IReadOnlyList<string> AvailableRoles { get; set; } = Array.Empty<string>();
    [Parameter] public IEnumerable<string> CurrentRoles { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Uses the default string comparer, so role names match case-sensitively here and in Submit's
    /// Except calls.
    /// </summary>
    private HashSet<string> _selectedRoles = new();
    private bool _isSubmitting;
    private string? _errorMessage;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::MudBlazor.MudStack>(2);
            __builder2.AddComponentParameter(3, "Spacing", 2);
            __builder2.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // A role that is in CurrentRoles but not in AvailableRoles gets no checkbox, yet
                // it stays in _selectedRoles, so Submit keeps it.
                foreach (var role in AvailableRoles)
                {
                    __builder3.OpenComponent<global::MudBlazor.MudCheckBox<bool>>(5);
                    __builder3.AddComponentParameter(6, "Value", _selectedRoles.Contains(role));
                    // foreach gives each iteration a fresh role variable, so every checkbox's
                    // lambda toggles its own role.
                    __builder3.AddComponentParameter(7, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, v => ToggleRole(role, v)));
                    __builder3.AddComponentParameter(8, "Label", role);
                    __builder3.AddComponentParameter(9, "Color", Color.Primary);
                    __builder3.CloseComponent();
                }
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    __builder3.OpenComponent<global::MudBlazor.MudAlert>(10);
                    __builder3.AddComponentParameter(11, "Severity", Severity.Error);
                    __builder3.AddComponentParameter(12, "Class", "mt-3");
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

    protected override void OnInitialized()
    {
        // Runs once, so later changes to CurrentRoles do not reset the ticks. Copying into a new
        // set leaves the caller's collection untouched and collapses duplicates.
        _selectedRoles = new HashSet<string>(CurrentRoles);
    }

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
        _isSubmitting = true;
        _errorMessage = null;
        try
        {
            // Diffs against the store's roles at save time, not against the CurrentRoles
            // parameter.
            var currentRoles = await UserManager.GetRolesAsync(User);

            // Example: the store has {Admin, Editor} and the selection is {Editor, Viewer}. Then
            // remove is [Admin], add is [Viewer], and Editor is left untouched.
            var rolesToRemove = currentRoles.Except(_selectedRoles).ToList();
            var rolesToAdd = _selectedRoles.Except(currentRoles).ToList();

            // Removals run before additions. A failed removal means nothing is added, but a
            // successful removal stays applied if the later add fails.
            if (rolesToRemove.Any())
            {
                var removeResult = await UserManager.RemoveFromRolesAsync(User, rolesToRemove);
                if (!removeResult.Succeeded)
                {
                    _errorMessage = string.Join(", ", removeResult.Errors.Select(e => e.Description));
                    return;
                }
            }

            if (rolesToAdd.Any())
            {
                var addResult = await UserManager.AddToRolesAsync(User, rolesToAdd);
                if (!addResult.Succeeded)
                {
                    _errorMessage = string.Join(", ", addResult.Errors.Select(e => e.Description));
                    return;
                }
            }

            // Closes with true even when both lists were empty and nothing was written.
            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            _errorMessage = ex.Message;
        }
        finally
        {
            // Also runs after the early returns, re-enabling Save so the user can retry.
            _isSubmitting = false;
        }
    }
}
