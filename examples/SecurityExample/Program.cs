/*
 * Hosts the example: MudBlazor and interactive server Razor components, ASP.NET Core Identity with
 * roles and the default token providers on an EF Core in-memory store, the two read models and a
 * console email sender, all registered before Build.
 */
using MicroPlumberd.Services.Identity;
using MicroPlumberd.Services.Identity.ReadModels;
using MicroPlumberd.Services.Identity.Stubs;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.EntityFrameworkCore;
using MudBlazor.Services;
using SecurityExample.Components;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
// An in-memory database, so every user and role is lost when the process stops.
builder.Services.AddDbContext<IdentityDbContext<User, Role, string>>(o => o.UseInMemoryDatabase("Security"));
builder.Services.AddIdentityCore<User>()
    .AddRoles<Role>()
    .AddEntityFrameworkStores<IdentityDbContext<User, Role, string>>()
    .AddDefaultTokenProviders();
builder.Services.AddScoped<RolesModel>();
builder.Services.AddScoped<UsersModel>();
builder.Services.AddSingleton<IEmailSender, ConsoleEmailSender>();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
