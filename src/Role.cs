namespace MicroPlumberd.Services.Identity;

/// <summary>
/// The role that RoleManager&lt;Role&gt; manages; Identity's role with its concurrency stamp.
/// </summary>
public class Role : IdentityRole { }
