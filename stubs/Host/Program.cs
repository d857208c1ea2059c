// The start: stands in for the MAUI app's Windows head. It gives MAUI's platform services, runs the
// app's own MauiProgram.CreateMauiApp(), creates the App and its window as MAUI would, and serves the
// root component that MainPage's BlazorWebView names, interactively in a browser on loopback.
using GarteZo.Host;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection.Extensions;

var mainThread = HostPlatform.Install();
var mauiApp = GarteZo.MauiProgram.CreateMauiApp();
var window = await mainThread.InvokeAsync(() =>
{
    var app = (Microsoft.Maui.Controls.Application)mauiApp.Services.GetRequiredService<Microsoft.Maui.IApplication>();
    return (Microsoft.Maui.Controls.Window)((Microsoft.Maui.IApplication)app).CreateWindow(
        new Microsoft.Maui.ActivationState(new Microsoft.Maui.MauiContext(mauiApp.Services)));
});
HostRoot.Attach(window);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseStaticWebAssets();
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5090");
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
foreach (var service in BlazorWebViewServices.Services!)
{
    // One instance for both hosts: singletons are taken from the app's own container.
    if (service.Lifetime == ServiceLifetime.Singleton && !service.ServiceType.IsGenericTypeDefinition && !service.IsKeyedService)
        builder.Services.TryAdd(ServiceDescriptor.Singleton(service.ServiceType, _ => mauiApp.Services.GetRequiredService(service.ServiceType)));
    else
        builder.Services.TryAdd(service);
}

var web = builder.Build();
HostRoot.Quit = () => web.Lifetime.StopApplication();
web.UseStaticFiles();
web.UseAntiforgery();
web.MapRazorComponents<HostPage>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(GarteZo.MauiProgram).Assembly);
web.Run();
