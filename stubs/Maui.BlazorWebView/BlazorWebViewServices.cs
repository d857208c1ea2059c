// Stands in for Microsoft.AspNetCore.Components.WebView.Maui's AddMauiBlazorWebView: it keeps the app's
// service collection so that the start can copy the app's registrations into the server it runs.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    /// <summary>
    /// The service collection AddMauiBlazorWebView was last given, or null before the call.
    /// </summary>
    public static class BlazorWebViewServices
    {
        public static IServiceCollection? Services { get; internal set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the web view: records the collection in BlazorWebViewServices.Services.
        /// </summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            BlazorWebViewServices.Services = services;
            return services;
        }
    }
}
