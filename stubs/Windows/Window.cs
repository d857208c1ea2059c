// Stands in for Microsoft.UI.Xaml.Window (WinUI) and the System.Runtime.InteropServices.WindowsRuntime namespace.
namespace Microsoft.UI.Xaml
{
    /// <summary>
    /// A native window of the app.
    /// </summary>
    public class Window
    {
        /// <summary>Brings the window to the foreground: the stand-in has no screen, so nothing to do.</summary>
        public void Activate()
        {
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>
    /// Holds nothing: SaleAudioRecorder imports this namespace but calls none of its members.
    /// </summary>
    public static class WindowsRuntimeNamespace
    {
    }
}
