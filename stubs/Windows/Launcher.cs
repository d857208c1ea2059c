// Stands in for Windows.System.Launcher: launching a URI is recorded in launcher.log in GARTEZO_DEVICE_OUT.
namespace Windows.System
{
    /// <summary>
    /// Opens URIs with the app registered for them.
    /// </summary>
    public static class Launcher
    {
        private static readonly object Gate = new object();

        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            lock (Gate)
            {
                global::System.IO.File.AppendAllText(DeviceSettings.File("launcher.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {uri}\n");
            }

            return Task.FromResult(true);
        }
    }
}
