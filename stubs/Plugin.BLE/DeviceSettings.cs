// Part of the Plugin.BLE stand-in: the settings of the simulated BLE printers.
namespace Plugin.BLE
{
    /// <summary>
    /// Settings of the simulated BLE printers, read from environment variables each time.
    /// </summary>
    internal static class DeviceSettings
    {
        /// <summary>Folder for device output: GARTEZO_DEVICE_OUT, else &lt;temp&gt;/gartezo-devices.</summary>
        public static string OutputFolder =>
            Environment.GetEnvironmentVariable("GARTEZO_DEVICE_OUT") is { Length: > 0 } path
                ? path
                : Path.Combine(Path.GetTempPath(), "gartezo-devices");

        /// <summary>Printer names from GARTEZO_BLE_PRINTERS (comma-separated); unset gives "MPT-II".</summary>
        public static IReadOnlyList<string> BlePrinters =>
            (Environment.GetEnvironmentVariable("GARTEZO_BLE_PRINTERS") ?? "MPT-II")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>Output file of a printer: ble-&lt;name&gt;.bin, characters not allowed in file names replaced by '_'.</summary>
        public static string OutputFile(string printerName)
        {
            string name = string.Concat(printerName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(OutputFolder, $"ble-{name}.bin");
        }
    }
}
