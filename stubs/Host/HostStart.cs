// Part of the start (stands in for the Windows head): what the head does before the web view shows.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GarteZo.Host
{
    public static class HostStart
    {
        /// <summary>
        /// Gives the platform services, builds the app through MauiProgram and creates the App and its
        /// window on the main thread, as MAUI does.
        /// </summary>
        public static async Task<MauiApp> StartAppAsync(string? dataDir = null)
        {
            var mainThread = HostPlatform.Install(dataDir);
            var mauiApp = MauiProgram.CreateMauiApp();
            var window = await mainThread.InvokeAsync(() =>
            {
                var app = mauiApp.Services.GetRequiredService<IApplication>();
                return (Window)app.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
            });
            HostRoot.Attach(window);
            return mauiApp;
        }

        /// <summary>
        /// Copies the services the app registered into the web host's container; singletons stay
        /// one instance, taken from the app's own container.
        /// </summary>
        public static void AddAppServices(IServiceCollection services, MauiApp mauiApp)
        {
            foreach (var service in BlazorWebViewServices.Services!)
            {
                if (service.Lifetime == ServiceLifetime.Singleton && !service.ServiceType.IsGenericTypeDefinition && !service.IsKeyedService)
                    services.TryAdd(ServiceDescriptor.Singleton(service.ServiceType, _ => mauiApp.Services.GetRequiredService(service.ServiceType)));
                else
                    services.TryAdd(service);
            }
        }
    }
}
