/*
 * Tests the users list and its dialogs, each test on a fresh in-memory Identity store: adding
 * users with a password or by invitation, confirming email, managing roles, resetting passwords,
 * deleting and searching. Each test seeds users and roles through the managers, drives the dialogs
 * by button text and field label through the SecurityTest helpers, and checks the store, the
 * rendered table and any mail sent. The tests expect the add dialog to offer an invitation only
 * when an IEmailSender was registered before anything was resolved.
 */
using Bunit;
using MicroPlumberd.Services.Identity;
using MicroPlumberd.Services.Identity.Blazor.Components;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Security.Tests;

public class UsersListTests : SecurityTest
{
    /// <summary>A configured sender for the tests, keeping what would have been sent.</summary>
    class RecordingEmailSender : IEmailSender
    {
        /// <summary>
        /// Every call appends one entry, in call order, so a test can assert how many mails went
        /// out and read each one's recipient and body.
        /// </summary>
        public readonly List<(string To, string Subject, string Body)> Sent = new();

        public Task SendEmailAsync(string email, string subject, string htmlMessage)
        {
            Sent.Add((email, subject, htmlMessage));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Creates a user whose username is its email, with a password that meets Identity's default
    /// rules, then creates each named role before adding the user to it, since a role must exist
    /// before a user can join it.
    /// </summary>
    async Task<User> CreateUser(string email, bool emailConfirmed = true, params string[] roles)
    {
        var user = new User { Email = email, UserName = email, EmailConfirmed = emailConfirmed };
        await UserManager.CreateAsync(user, "Str0ng!Pass");
        foreach (var role in roles)
        {
            await RoleManager.CreateAsync(new Role { Name = role });
            await UserManager.AddToRoleAsync(user, role);
        }
        return user;
    }

    [Fact]
    public async Task ListShowsEachUsersEmailUserNameAndConfirmation()
    {
        var cut = RenderWithDialogs<UsersList>();
        Assert.Contains("No users found.", cut.Markup);

        // Created without a password; bob leaves EmailConfirmed at false, so his confirmation cell
        // is expected to show the error colour.
        await UserManager.CreateAsync(new User { Email = "ann@example.com", UserName = "ann", EmailConfirmed = true });
        await UserManager.CreateAsync(new User { Email = "bob@example.com", UserName = "bob" });
        cut.FindComponent<UsersList>().Render(_ => { });

        var rows = cut.FindAll("tbody tr");
        Assert.Equal(2, rows.Count);
        var ann = rows.Single(r => r.TextContent.Contains("ann@example.com"));
        var bob = rows.Single(r => r.TextContent.Contains("bob@example.com"));
        // Columns are email, username, then the confirmation icon.
        Assert.Equal("ann", ann.QuerySelectorAll("td")[1].TextContent.Trim());
        Assert.Contains("mud-success-text", ann.QuerySelectorAll("td")[2].InnerHtml);
        Assert.Contains("mud-error-text", bob.QuerySelectorAll("td")[2].InnerHtml);
    }

    [Fact]
    public async Task AddUserWithAPasswordTakesTheTickedRolesAndEmailConfirmed()
    {
        await RoleManager.CreateAsync(new Role { Name = "Editors" });
        var cut = RenderWithDialogs<UsersList>();

        Click(cut, "Add User");
        Fill(cut, "Email", "ann@example.com");
        // With no email sender registered, the dialog is expected to offer no invitation and to
        // leave Email Confirmed open to change.
        Assert.DoesNotContain("invitation", cut.Find(".mud-dialog").TextContent);
        Assert.False(CheckBox(cut, "Email Confirmed").HasAttribute("disabled"));
        // Typing a username and clearing it again leaves the field empty; the test then expects
        // the email to be used as the username.
        Fill(cut, "Username", "ann");
        Fill(cut, "Username", "");
        Fill(cut, "Password", "Str0ng!Pass");
        Tick(cut, "Editors", true);
        Click(cut, "Create");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        var user = await UserManager.FindByEmailAsync("ann@example.com");
        Assert.NotNull(user);
        Assert.Equal("ann@example.com", user.UserName);
        // EmailConfirmed is expected true without the test ticking it.
        Assert.True(user.EmailConfirmed);
        Assert.True(await UserManager.CheckPasswordAsync(user, "Str0ng!Pass"));
        Assert.Equal(["Editors"], await UserManager.GetRolesAsync(user));
        Assert.Contains("ann@example.com", cut.Find("table").TextContent);
    }

    [Fact]
    public async Task AddUserKeepsTheDialogOpenOnMissingOrRefusedInput()
    {
        await CreateUser("bob@example.com");
        var cut = RenderWithDialogs<UsersList>();
        Click(cut, "Add User");

        // The checks come in order: email, then password, then Identity's password rules, then
        // Identity's duplicate check.
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Equal("Email is required", Alert(cut)));

        Fill(cut, "Email", "ann@example.com");
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Equal("Password is required", Alert(cut)));

        Fill(cut, "Password", "weak");
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Contains("Passwords must have at least one digit", Alert(cut)));

        // Bob's username is his email, so reusing that email is refused as a taken username.
        Fill(cut, "Email", "bob@example.com");
        Fill(cut, "Password", "Str0ng!Pass");
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Equal("Username 'bob@example.com' is already taken.", Alert(cut)));
        // None of the refused attempts may have created a user.
        Assert.Single(UserManager.Users);
    }

    [Fact]
    public async Task InviteUserCreatesItWithoutAPasswordAndMailsASetPasswordLink()
    {
        // Registered before RoleManager or the render resolves any service, so the dialog finds
        // this sender and offers the invitation.
        var sender = new RecordingEmailSender();
        Context.Services.AddSingleton<IEmailSender>(sender);
        await RoleManager.CreateAsync(new Role { Name = "Editors" });
        var cut = RenderWithDialogs<UsersList>();

        Click(cut, "Add User");
        // With the invitation on, the dialog is expected to ask for no password.
        Assert.Empty(cut.FindAll(".mud-dialog .mud-input-control").Where(c => c.TextContent.Contains("Password")));
        Fill(cut, "Email", "ann@example.com");
        Tick(cut, "Editors", true);
        Click(cut, "Create");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        var user = (await UserManager.FindByEmailAsync("ann@example.com"))!;
        Assert.False(user.EmailConfirmed);
        Assert.False(await UserManager.HasPasswordAsync(user));
        Assert.Equal(["Editors"], await UserManager.GetRolesAsync(user));

        var mail = Assert.Single(sender.Sent);
        Assert.Equal("ann@example.com", mail.To);
        // Pulls the first single-quoted href out of the mail body; the link must point at
        // Account/SetPassword on the test renderer's base address and carry the email and a token.
        var link = System.Text.RegularExpressions.Regex.Match(mail.Body, "href='([^']+)'").Groups[1].Value;
        var uri = new Uri(link);
        Assert.Equal("http://localhost/Account/SetPassword", uri.GetLeftPart(UriPartial.Path));
        var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);
        Assert.Equal("ann@example.com", query["email"]);
        // Using the mailed token as a password reset token proves the link would let the invited
        // user set a password.
        Assert.True((await UserManager.ResetPasswordAsync(user, query["token"]!, "Str0ng!Pass")).Succeeded);
    }

    [Fact]
    public async Task InviteUserUntickedAsksForAPasswordAndSendsNoMail()
    {
        var sender = new RecordingEmailSender();
        Context.Services.AddSingleton<IEmailSender>(sender);
        var cut = RenderWithDialogs<UsersList>();

        Click(cut, "Add User");
        Fill(cut, "Email", "ann@example.com");
        // Unticking the invitation brings the password back as required; the user is then created
        // confirmed and no mail goes out.
        Tick(cut, "Send invitation email", false);
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Equal("Password is required", Alert(cut)));

        Fill(cut, "Password", "Str0ng!Pass");
        Click(cut, "Create");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.True((await UserManager.FindByEmailAsync("ann@example.com"))!.EmailConfirmed);
        Assert.Empty(sender.Sent);
    }

    [Fact]
    public async Task ConfirmEmailConfirmsTheUserAndTurnsTheIcon()
    {
        await CreateUser("bob@example.com", emailConfirmed: false);
        var cut = RenderWithDialogs<UsersList>();

        // For an unconfirmed user the row's first button is expected to confirm the email and
        // switch the third cell's icon to the success colour.
        Act(cut, c => c.Find("tbody tr button").Click());

        cut.WaitForAssertion(() => Assert.Contains("mud-success-text", cut.FindAll("tbody td")[2].InnerHtml));
        Assert.True((await UserManager.FindByEmailAsync("bob@example.com"))!.EmailConfirmed);
    }

    [Fact]
    public async Task ManageRolesMakesTheUsersRolesTheTickedSet()
    {
        var user = await CreateUser("bob@example.com", true, "Admin");
        await RoleManager.CreateAsync(new Role { Name = "Editors" });
        var cut = RenderWithDialogs<UsersList>();

        // For a confirmed user the first row button opens the roles dialog; the wait lets the
        // dialog show the user's current roles before they are changed.
        Act(cut, c => c.Find("tbody tr button").Click());
        cut.WaitForAssertion(() => Assert.True(CheckBox(cut, "Admin").HasAttribute("checked")));
        Tick(cut, "Admin", false);
        Tick(cut, "Editors", true);
        Click(cut, "Save");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        // The user's roles must end up exactly the ticked set: Admin removed, Editors added.
        Assert.Equal(["Editors"], await UserManager.GetRolesAsync(user));
    }

    [Fact]
    public async Task ResetPasswordSetsTheNewPassword()
    {
        var user = await CreateUser("bob@example.com");
        var cut = RenderWithDialogs<UsersList>();

        // The second row button opens the reset password dialog.
        Act(cut, c => c.FindAll("tbody tr button")[1].Click());
        Fill(cut, "New Password", "An0ther!Pass");
        Fill(cut, "Confirm Password", "An0ther!Pass");
        Click(cut, "Reset Password");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.True(await UserManager.CheckPasswordAsync(user, "An0ther!Pass"));
    }

    [Fact]
    public async Task ResetPasswordRefusesABlankUnequalOrWeakPassword()
    {
        var user = await CreateUser("bob@example.com");
        var cut = RenderWithDialogs<UsersList>();
        Act(cut, c => c.FindAll("tbody tr button")[1].Click());

        // Refusals come in order: blank, unequal fields, then Identity's password rules.
        Click(cut, "Reset Password");
        cut.WaitForAssertion(() => Assert.Equal("Password is required", Alert(cut)));

        Fill(cut, "New Password", "An0ther!Pass");
        Fill(cut, "Confirm Password", "Different!Pass1");
        Click(cut, "Reset Password");
        cut.WaitForAssertion(() => Assert.Equal("Passwords do not match", Alert(cut)));

        Fill(cut, "New Password", "weak");
        Fill(cut, "Confirm Password", "weak");
        Click(cut, "Reset Password");
        cut.WaitForAssertion(() => Assert.Contains("Passwords must have at least one digit", Alert(cut)));
        // After all three refusals the original password still works.
        Assert.True(await UserManager.CheckPasswordAsync(user, "Str0ng!Pass"));
    }

    [Fact]
    public async Task DeleteUserRemovesTheUserFromTheStoreAndTheList()
    {
        await CreateUser("bob@example.com");
        var cut = RenderWithDialogs<UsersList>();

        // The third row button opens the delete confirmation.
        Act(cut, c => c.FindAll("tbody tr button")[2].Click());
        Click(cut, "Delete");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.Empty(UserManager.Users);
        Assert.Contains("No users found.", cut.Markup);
    }

    [Fact]
    public async Task SearchNarrowsTheRowsByEmailOrUserNameAndClearRestoresThem()
    {
        await UserManager.CreateAsync(new User { Email = "ann@example.com", UserName = "annie" });
        await UserManager.CreateAsync(new User { Email = "bob@example.com", UserName = "bobby" });
        await UserManager.CreateAsync(new User { Email = "carl@sample.org", UserName = "carl" });
        var cut = RenderWithDialogs<UsersList>();

        Click(cut, "Search");
        // Search matches the email by default and ignores case, so SAMPLE finds only carl.
        Act(cut, c => c.Find("input[type=text]").Input("SAMPLE"));
        Assert.Equal("carl@sample.org", cut.Find("tbody tr td").TextContent.Trim());
        Assert.Single(cut.FindAll("tbody tr"));

        // The second radio switches the search to usernames, where nni matches only annie.
        Act(cut, c => c.FindAll("input[type=radio]")[1].Click());
        Act(cut, c => c.Find("input[type=text]").Input("nni"));
        Assert.Equal("ann@example.com", Assert.Single(cut.FindAll("tbody tr")).QuerySelector("td")!.TextContent.Trim());

        // Clear brings all three rows back.
        Click(cut, "Clear");
        Assert.Equal(3, cut.FindAll("tbody tr").Count);
    }
}
