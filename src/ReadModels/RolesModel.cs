namespace MicroPlumberd.Services.Identity.ReadModels;

/// <summary>
/// Read model of the roles: Items reads the Identity store on every call, so a list that renders
/// again shows the store as it is now.
/// </summary>
public class RolesModel(RoleManager<Role> roleManager)
{
    public IEnumerable<Role> Items => roleManager.Roles.ToList();
}
