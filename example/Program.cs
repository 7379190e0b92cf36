/*
 * Starts a Blazor Server app with FluentUI. Before the app is built, it fills an in-memory data
 * service with five people and registers that service as a singleton. It also registers the
 * attribute-based authorization service and a scoped modal service, then maps App in interactive
 * server mode.
 */
using Example;
using Humbaba.Authorization.Services;
using Ishtar.Modals.Abstractions.Interfaces;
using Kelpie.Abstractions.Interfaces;
using Kelpie.Stubs;
using Microsoft.FluentUI.AspNetCore.Components;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();

var data = new InMemoryKelpieService();
// No Id is given here, so Create gives each person a new one.
foreach (var (name, age) in new[] { ("Alice", 34), ("Bruno", 27), ("Chloé", 41), ("David", 19), ("Emma", 52) })
    await data.Create(new Person { Name = name, Age = age });
builder.Services.AddSingleton<IKelpieService>(data);
builder.Services.AddSingleton<IHumbabaAuthorizationService, HumbabaAuthorizationService>();
builder.Services.AddScoped<IModalService, ModalService>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
