// Stands in for System.Drawing.Printing (PrinterSettings, PageSettings, PrintDocument, PrintPageEventArgs):
// printers are simulated and what they print is appended to a file per printer.
using System.Text;

namespace System.Drawing.Printing
{
    /// <summary>
    /// The printer a document goes to. InstalledPrinters lists the simulated USB printers
    /// (GARTEZO_USB_PRINTERS; unset gives "USB-POS-80").
    /// </summary>
    public sealed class PrinterSettings
    {
        public static IReadOnlyList<string> InstalledPrinters => DeviceSettings.Names("GARTEZO_USB_PRINTERS", "USB-POS-80");

        public string PrinterName { get; set; } = string.Empty;
    }

    /// <summary>
    /// The settings of a document's pages, with the printer they go to.
    /// </summary>
    public sealed class PageSettings
    {
        public PrinterSettings PrinterSettings { get; } = new PrinterSettings();
    }

    public delegate void PrintPageEventHandler(object sender, PrintPageEventArgs e);

    /// <summary>
    /// Data for one page being printed.
    /// </summary>
    public sealed class PrintPageEventArgs : EventArgs
    {
        internal PrintPageEventArgs(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics? Graphics { get; }
    }

    /// <summary>
    /// A print job of one page. Print() raises PrintPage and appends the page's text to the
    /// printer's file (usb-&lt;name&gt;.txt in GARTEZO_DEVICE_OUT). It holds no system resource, so
    /// disposing it releases nothing.
    /// </summary>
    public sealed class PrintDocument : IDisposable
    {
        private static readonly object OutputLock = new object();

        public PageSettings DefaultPageSettings { get; } = new PageSettings();

        public event PrintPageEventHandler? PrintPage;

        public void Print()
        {
            string printer = DefaultPageSettings.PrinterSettings.PrinterName;
            if (!PrinterSettings.InstalledPrinters.Contains(printer))
            {
                throw new InvalidOperationException($"Printer '{printer}' is not installed.");
            }

            var text = new StringBuilder();
            PrintPage?.Invoke(this, new PrintPageEventArgs(new Graphics(text)));

            lock (OutputLock)
            {
                File.AppendAllText(DeviceSettings.File($"usb-{printer}.txt"), text.ToString());
            }
        }

        public void Dispose() { }
    }
}
