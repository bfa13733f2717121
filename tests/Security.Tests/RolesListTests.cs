using Bunit;
using MicroPlumberd.Services.Identity;
using MicroPlumberd.Services.Identity.Blazor.Components;
using Xunit;

namespace Security.Tests;

public class RolesListTests : SecurityTest
{
    [Fact]
    public async Task AddRoleCreatesTheRoleAndTheListShowsIt()
    {
        await RoleManager.CreateAsync(new Role { Name = "Admin" });
        var cut = RenderWithDialogs<RolesList>();
        Assert.Contains("Admin", cut.Find("table").TextContent);

        Click(cut, "Add Role");
        cut.Find(".mud-dialog input").Change("Editors");
        Click(cut, "Create");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.NotNull(await RoleManager.FindByNameAsync("Editors"));
        Assert.Contains("Editors", cut.Find("table").TextContent);
    }
}
