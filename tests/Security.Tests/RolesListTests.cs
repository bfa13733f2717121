/*
 * Tests the roles list as rendered beside the dialog providers, each test on its own fresh
 * in-memory Identity store from SecurityTest. Each test seeds roles through RoleManager, drives
 * the list and its dialogs by button text through Click and Act, then checks both the store and
 * the rendered table, including the validation alerts that keep a dialog open.
 */
using Bunit;
using MicroPlumberd.Services.Identity;
using MicroPlumberd.Services.Identity.Blazor.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace Security.Tests;

public class RolesListTests : SecurityTest
{
    [Fact]
    public async Task ListShowsTheStoresRolesWithAdminHighlightedAndNotDeletable()
    {
        var cut = RenderWithDialogs<RolesList>();
        Assert.Contains("No roles found.", cut.Markup);

        await RoleManager.CreateAsync(new Role { Name = "Admin" });
        await RoleManager.CreateAsync(new Role { Name = "Editors" });
        // The roles were added after the first render, so the test renders the list again before
        // reading its rows.
        cut.FindComponent<RolesList>().Render(_ => { });

        var rows = cut.FindAll("tbody tr");
        Assert.Equal(2, rows.Count);
        var admin = rows.Single(r => r.TextContent.Contains("Admin"));
        var editors = rows.Single(r => r.TextContent.Contains("Editors"));
        Assert.Contains("mud-chip-color-primary", admin.QuerySelector(".mud-chip")!.ClassName);
        Assert.DoesNotContain("mud-chip-color-primary", editors.QuerySelector(".mud-chip")!.ClassName);
        // The second button of a row is its delete button, the one the delete test clicks; the
        // test expects it disabled for Admin only.
        Assert.True(admin.QuerySelectorAll("button")[1].HasAttribute("disabled"));
        Assert.False(editors.QuerySelectorAll("button")[1].HasAttribute("disabled"));
    }

    [Fact]
    public async Task AddRoleCreatesTheRoleAndTheListShowsIt()
    {
        await RoleManager.CreateAsync(new Role { Name = "Admin" });
        var cut = RenderWithDialogs<RolesList>();
        Assert.Contains("Admin", cut.Find("table").TextContent);

        // Click takes the last button with the given text, so once the dialog is open its Create
        // button is the one pressed.
        Click(cut, "Add Role");
        Act(cut, c => c.Find(".mud-dialog input").Change("Editors"));
        Click(cut, "Create");

        // The dialog closes asynchronously, so the test waits for it to be gone before checking
        // the store and the table.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.NotNull(await RoleManager.FindByNameAsync("Editors"));
        Assert.Contains("Editors", cut.Find("table").TextContent);
    }

    [Fact]
    public async Task AddRoleKeepsTheDialogOpenOnABlankOrTakenName()
    {
        await RoleManager.CreateAsync(new Role { Name = "Admin" });
        var cut = RenderWithDialogs<RolesList>();
        Click(cut, "Add Role");

        // Pressing Create with the field still empty must show the required-name alert.
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Equal("Role name is required", cut.Find(".mud-dialog .mud-alert").TextContent.Trim()));

        Act(cut, c => c.Find(".mud-dialog input").Change("Admin"));
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Equal("Role name 'Admin' is already taken.", cut.Find(".mud-dialog .mud-alert").TextContent.Trim()));
        // Neither refused attempt may add a role: only the seeded Admin is left.
        Assert.Single(RoleManager.Roles);
    }

    [Fact]
    public async Task EditRoleRenamesTheRoleAndRefusesABlankName()
    {
        await RoleManager.CreateAsync(new Role { Name = "Editors" });
        var cut = RenderWithDialogs<RolesList>();

        // The first button of the only row opens the edit dialog; the single space below counts as
        // a blank name.
        Act(cut, c => c.Find("tbody tr button").Click());
        Act(cut, c => c.Find(".mud-dialog input").Change(" "));
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Equal("Role name is required", cut.Find(".mud-dialog .mud-alert").TextContent.Trim()));

        Act(cut, c => c.Find(".mud-dialog input").Change("Writers"));
        Click(cut, "Save");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.Equal("Writers", Assert.Single(RoleManager.Roles).Name);
        Assert.Contains("Writers", cut.Find("table").TextContent);
    }

    [Fact]
    public async Task DeleteRoleRemovesTheRoleFromTheStoreAndTheList()
    {
        await RoleManager.CreateAsync(new Role { Name = "Admin" });
        await RoleManager.CreateAsync(new Role { Name = "Editors" });
        var cut = RenderWithDialogs<RolesList>();

        Act(cut, c => c.FindAll("tbody tr").Single(r => r.TextContent.Contains("Editors")).QuerySelectorAll("button")[1].Click());
        Click(cut, "Delete");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.Null(await RoleManager.FindByNameAsync("Editors"));
        Assert.DoesNotContain("Editors", cut.Find("table").TextContent);
    }

    [Fact]
    public async Task DeleteRoleDialogRefusesTheAdminRole()
    {
        var admin = new Role { Name = "Admin" };
        await RoleManager.CreateAsync(admin);
        var cut = RenderWithDialogs<RolesList>();

        // Admin's own delete button is disabled in the list, so the test opens DeleteRoleDialog
        // directly through the dialog service, inside the renderer, to check that the dialog
        // refuses too.
        var parameters = new DialogParameters<DeleteRoleDialog> { { x => x.RoleManager, RoleManager }, { x => x.Role, admin } };
        await cut.InvokeAsync(() => Context.Services.GetRequiredService<IDialogService>().ShowAsync<DeleteRoleDialog>("Delete Role", parameters));
        Click(cut, "Delete");

        cut.WaitForAssertion(() => Assert.Contains("Cannot delete the Admin role", cut.Find(".mud-dialog").TextContent));
        // The refusal leaves Admin in the store.
        Assert.NotNull(await RoleManager.FindByNameAsync("Admin"));
    }

    [Fact]
    public async Task SearchNarrowsTheRowsByNameAndClearRestoresThem()
    {
        foreach (var name in new[] { "Admin", "Editors", "Viewers" })
            await RoleManager.CreateAsync(new Role { Name = name });
        var cut = RenderWithDialogs<RolesList>();

        Click(cut, "Search");
        // The search is expected to ignore case: VIEW keeps only Viewers.
        Act(cut, c => c.Find("input[type=text]").Input("VIEW"));
        Assert.Equal("Viewers", Assert.Single(cut.FindAll("tbody tr")).QuerySelector("td")!.TextContent.Trim());

        // Clear empties the search and all three rows come back.
        Click(cut, "Clear");
        Assert.Equal(3, cut.FindAll("tbody tr").Count);
    }
}
