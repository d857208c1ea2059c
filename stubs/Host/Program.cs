// The start: stands in for the MAUI app's Windows head. It gives MAUI's platform services, runs the
// app's own MauiProgram.CreateMauiApp(), creates the App and its window as MAUI would, and serves the
// root component that MainPage's BlazorWebView names, interactively in a browser on loopback.
using GarteZo.Host;

var mauiApp = await HostStart.StartAppAsync();

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseStaticWebAssets();
builder.Logging.AddFilter("Microsoft", LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5090");
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
HostStart.AddAppServices(builder.Services, mauiApp);

var web = builder.Build();
HostRoot.Quit = () => web.Lifetime.StopApplication();
web.UseStaticFiles();
web.UseAntiforgery();
web.MapRazorComponents<HostPage>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(GarteZo.MauiProgram).Assembly);
web.Run();
