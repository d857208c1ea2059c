// Stands in for Microsoft.AspNetCore.Components.WebView.Maui's BlazorWebView and RootComponent: the view
// holds its host page and root components, which the start (stubs/Host) reads to serve them.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    /// <summary>
    /// A view that shows a Blazor app: HostPage is the HTML page it loads and RootComponents
    /// the components mounted into it.
    /// </summary>
    public class BlazorWebView : View
    {
        public string? HostPage { get; set; }

        public ObservableCollection<RootComponent> RootComponents { get; } = new ObservableCollection<RootComponent>();
    }

    /// <summary>
    /// A component mounted into the host page at the element the CSS selector names.
    /// </summary>
    public class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }
}
