/*
 * Prints a receipt on an installed system printer by name. One page is drawn with the order number
 * in large type above the same text that the Bluetooth path sends. Any printing or drawing failure
 * is swallowed.
 */
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using GarteZo.Models;
using Font = System.Drawing.Font;
using Brushes = System.Drawing.Brushes;

namespace GarteZo.Helpers
{
    public static class PrinterHelperUSB
    {
        /// <summary>
        /// Lists the names of all printers installed on the system.
        /// </summary>
        public static List<string> CreateUSBDeviceList()
        {
            List<string> list = [];

            foreach (var item in PrinterSettings.InstalledPrinters)
            {
                list.Add(item.ToString());
            }

            return list;
        }

        public static void PrintOnUSB(string printer, RecieptModel recieptModel)
        {
            try
            {
                using PrintDocument print = new PrintDocument();
                // The page handler captures recieptModel, so the text is built when the page is
                // drawn.
                print.PrintPage += (s, e) => PrintOnUSB(s, e, recieptModel);
                print.DefaultPageSettings.PrinterSettings.PrinterName = printer;
                // Print runs the page handler. Because the handler never sets HasMorePages,
                // exactly one page is printed.
                print.Print();
            }
            catch
            {
                return;
            }
        }

        static void PrintOnUSB(object sender, PrintPageEventArgs e, RecieptModel recieptModel)
        {
            try
            {
                string text = PrinterHelperBT.CreateTextForPrinter(recieptModel);

                string oid = recieptModel.Oid.ToString();
                using var fontOid = new Font("Arial", 30);
                using var fontText = new Font("Arial", 9);
                // The number is drawn at y 10 and the body at y 80, leaving room below the
                // 30-point number.
                e.Graphics!.DrawString(oid, fontOid, Brushes.Black, 0, 10);
                e.Graphics.DrawString(text, fontText, Brushes.Black, 0, 80);
            }
            catch
            {
                return;
            }
        }
    }
}
