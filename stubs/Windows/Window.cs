// Stands in for Microsoft.UI.Xaml.Window (WinUI) and the System.Runtime.InteropServices.WindowsRuntime namespace.
namespace Microsoft.UI.Xaml
{
    /// <summary>
    /// A native window of the app.
    /// </summary>
    public class Window
    {
        /// <summary>True once the window has been brought to the foreground.</summary>
        public bool IsActive { get; private set; }

        public void Activate()
        {
            IsActive = true;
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
