// Part of the start (stands in for the Windows head): the interactive root that renders the
// BlazorWebView's root component, rebuilt in the browser when the window's page is replaced; addresses
// outside the app go to the launcher.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace GarteZo.Host
{
    public sealed class HostRoot : ComponentBase, IDisposable
    {
        private static event Action? PageReplaced;
        private static BlazorWebView? webView;

        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>What Application.Quit() does in this head.</summary>
        public static Action Quit { get; set; } = () => { };

        /// <summary>The web view of the window's page; its first root component is served.</summary>
        public static RootComponent Root => webView!.RootComponents.First();

        /// <summary>The web view's host page, as the app's static web asset.</summary>
        public static string HostPage => "_content/GarteZo/" + webView!.HostPage!.Replace("wwwroot/", "");

        public static void Attach(Microsoft.Maui.Controls.Window window)
        {
            window.Parent!.Handler = new QuitHandler();
            webView = (BlazorWebView)((Microsoft.Maui.Controls.ContentPage)window.Page!).Content;
            window.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(window.Page)) return;
                webView = (BlazorWebView)((Microsoft.Maui.Controls.ContentPage)window.Page!).Content;
                PageReplaced?.Invoke();
            };
        }

        private IDisposable? externalLinks;

        /// <summary>
        /// As the Windows web view does, an address outside the app is not loaded in the page but
        /// handed to Windows.System.Launcher.
        /// </summary>
        protected override void OnInitialized()
        {
            PageReplaced += Reload;
            externalLinks = Navigation.RegisterLocationChangingHandler(context =>
            {
                var target = Navigation.ToAbsoluteUri(context.TargetLocation);
                if (!target.AbsoluteUri.StartsWith(Navigation.BaseUri, StringComparison.OrdinalIgnoreCase))
                {
                    context.PreventNavigation();
                    _ = Windows.System.Launcher.LaunchUriAsync(target);
                }
                return ValueTask.CompletedTask;
            });
        }

        private void Reload() => _ = InvokeAsync(() => Navigation.NavigateTo(Navigation.Uri, forceLoad: true));

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent(0, Root.ComponentType!);
            builder.CloseComponent();
        }

        public void Dispose()
        {
            PageReplaced -= Reload;
            externalLinks?.Dispose();
        }

        /// <summary>The application's handler: the head ends when the app asks to quit.</summary>
        private sealed class QuitHandler : Microsoft.Maui.IElementHandler
        {
            public object? PlatformView => null;
            public Microsoft.Maui.IElement? VirtualView { get; private set; }
            public Microsoft.Maui.IMauiContext? MauiContext { get; private set; }
            public void SetMauiContext(Microsoft.Maui.IMauiContext mauiContext) => MauiContext = mauiContext;
            public void SetVirtualView(Microsoft.Maui.IElement view) => VirtualView = view;
            public void UpdateValue(string property) { }
            public void Invoke(string command, object? args) { if (command == "Terminate") Quit(); }
            public void DisconnectHandler() { }
        }
    }
}
