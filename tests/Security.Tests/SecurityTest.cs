using AngleSharp.Dom;
using Bunit;
using MicroPlumberd.Services.Identity;
using MicroPlumberd.Services.Identity.ReadModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Xunit;

namespace Security.Tests;

/// <summary>
/// A bUnit context registered as the example host registers the library: MudBlazor, Identity on a
/// fresh in-memory store with the default token providers, and the two read models.
/// </summary>
public abstract class SecurityTest : IAsyncLifetime
{
    protected readonly BunitContext Context = new();

    protected SecurityTest()
    {
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        Context.JSInterop.Mode = JSRuntimeMode.Loose;
        Context.Services.AddMudServices();
        Context.Services.AddDataProtection();
        Context.Services.AddDbContext<IdentityDbContext<User, Role, string>>(o => o.UseInMemoryDatabase(Guid.NewGuid().ToString()));
        Context.Services.AddIdentityCore<User>()
            .AddRoles<Role>()
            .AddEntityFrameworkStores<IdentityDbContext<User, Role, string>>()
            .AddDefaultTokenProviders();
        Context.Services.AddScoped<RolesModel>();
        Context.Services.AddScoped<UsersModel>();
    }

    protected RoleManager<Role> RoleManager => Context.Services.GetRequiredService<RoleManager<Role>>();
    protected UserManager<User> UserManager => Context.Services.GetRequiredService<UserManager<User>>();

    /// <summary>Renders the list beside the providers that open its dialogs, as the example page does.</summary>
    protected IRenderedComponent<IComponent> RenderWithDialogs<TList>() where TList : IComponent
        => Context.Render(b =>
        {
            b.OpenComponent<MudPopoverProvider>(0);
            b.CloseComponent();
            b.OpenComponent<MudDialogProvider>(1);
            b.CloseComponent();
            b.OpenComponent<TList>(2);
            b.CloseComponent();
        });

    /// <summary>
    /// Finds and acts inside the renderer, again after each render until it succeeds, since the
    /// dialogs render asynchronously and a handler found before a render may be gone after it.
    /// </summary>
    protected static void Act(IRenderedComponent<IComponent> cut, Action<IRenderedComponent<IComponent>> action)
        => cut.WaitForAssertion(() => cut.InvokeAsync(() => action(cut)).GetAwaiter().GetResult());

    protected static void Click(IRenderedComponent<IComponent> cut, string text)
        => Act(cut, c => c.FindAll("button").Last(b => b.TextContent.Trim() == text).Click());

    protected static void Fill(IRenderedComponent<IComponent> cut, string label, string value)
        => Act(cut, c => Input(c, label).Change(value));

    protected static void Tick(IRenderedComponent<IComponent> cut, string label, bool value)
        => Act(cut, c => CheckBox(c, label).Change(value));

    protected static IElement Input(IRenderedComponent<IComponent> cut, string label)
        => cut.FindAll(".mud-dialog .mud-input-control").Last(c => c.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input")!;

    protected static IElement CheckBox(IRenderedComponent<IComponent> cut, string label)
        => cut.FindAll(".mud-dialog label.mud-checkbox").Single(c => c.TextContent.Trim() == label).QuerySelector("input")!;

    protected static string Alert(IRenderedComponent<IComponent> cut) => cut.Find(".mud-dialog .mud-alert").TextContent.Trim();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await Context.DisposeAsync();
}
