/*
 * Adds the role manager that AddUserDialog receives as a component parameter.
 */
namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class AddUserDialog : ComponentBase
{
    [Parameter] public RoleManager<Role> RoleManager { get; set; } = null!;
}
