// Part of the Windows stand-in: where the simulated devices keep their state and output.
namespace Windows
{
    /// <summary>
    /// Settings of the simulated Windows devices, read from environment variables each time.
    /// </summary>
    internal static class DeviceSettings
    {
        /// <summary>Folder for device state and output: GARTEZO_DEVICE_OUT, else &lt;temp&gt;/gartezo-devices.</summary>
        public static string OutputFolder =>
            Environment.GetEnvironmentVariable("GARTEZO_DEVICE_OUT") is { Length: > 0 } path
                ? path
                : Path.Combine(Path.GetTempPath(), "gartezo-devices");

        public static string File(string name)
        {
            Directory.CreateDirectory(OutputFolder);
            return Path.Combine(OutputFolder, name);
        }
    }
}
