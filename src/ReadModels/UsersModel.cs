namespace MicroPlumberd.Services.Identity.ReadModels;

/// <summary>
/// Read model of the users: Items reads the Identity store on every call, so a list that renders
/// again shows the store as it is now.
/// </summary>
public class UsersModel(UserManager<User> userManager)
{
    public IEnumerable<User> Items => userManager.Users.ToList();
}
