namespace MicroPlumberd.Services.Identity;

/// <summary>
/// The account that UserManager&lt;User&gt; manages; Identity's user with its concurrency stamp.
/// </summary>
public class User : IdentityUser { }
