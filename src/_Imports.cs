/*
 * Global using directives make these namespaces available in every C# file of the project without
 * per-file usings, which is why the component files here use MudBlazor and Identity types
 * directly. The empty _Imports class declares nothing and adds no members.
 */
global using System;
global using System.Collections;
global using System.Collections.Generic;
global using System.Linq;
global using System.Linq.Expressions;
global using System.Net.Http;
global using System.Net.Http.Json;
global using System.Threading.Tasks;
global using MudBlazor;
global using Microsoft.AspNetCore;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Authorization;
global using Microsoft.AspNetCore.Components.Routing;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.AspNetCore.Components.Web.Virtualization;
global using Microsoft.AspNetCore.Identity;
global using Microsoft.JSInterop;
global using MicroPlumberd.Services.Identity.Blazor;
global using MicroPlumberd.Services.Identity.Blazor.Components;

namespace MicroPlumberd.Services.Identity.Blazor;

public class _Imports { }
