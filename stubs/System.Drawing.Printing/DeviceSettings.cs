// Part of the System.Drawing.Printing stand-in: the settings of the simulated USB printers.
namespace System.Drawing.Printing
{
    /// <summary>
    /// Settings of the simulated USB printers, read from environment variables each time.
    /// </summary>
    internal static class DeviceSettings
    {
        /// <summary>Folder for device output: GARTEZO_DEVICE_OUT, else &lt;temp&gt;/gartezo-devices.</summary>
        public static string OutputFolder =>
            Environment.GetEnvironmentVariable("GARTEZO_DEVICE_OUT") is { Length: > 0 } path
                ? path
                : Path.Combine(Path.GetTempPath(), "gartezo-devices");

        /// <summary>Printer names from GARTEZO_USB_PRINTERS (comma-separated); unset gives "USB-POS-80".</summary>
        public static IReadOnlyList<string> UsbPrinters =>
            (Environment.GetEnvironmentVariable("GARTEZO_USB_PRINTERS") ?? "USB-POS-80")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>Output file of a printer: usb-&lt;name&gt;.txt, characters not allowed in file names replaced by '_'.</summary>
        public static string OutputFile(string printerName)
        {
            string name = string.Concat(printerName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(OutputFolder, $"usb-{name}.txt");
        }
    }
}
