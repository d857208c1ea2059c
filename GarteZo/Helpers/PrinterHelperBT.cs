/*
 * Sends a text receipt to a Bluetooth LE printer. A scan fills the shared device set under a lock.
 * A print call looks the printer up by name in that set, asks for the largest write size and
 * streams a fixed byte sequence to the first writable characteristic it finds. Printing only
 * searches the set, so CreateBLEDeviceListAsync has to have run before it; an unknown name prints
 * nothing. On a write failure the job rescans and retries itself once. CreateTextForPrinter builds
 * the receipt body, which the USB printing path reuses as well.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;
using GarteZo.Models;

namespace GarteZo.Helpers
{
    public sealed class PrinterHelperBT
    {
        /// <summary>
        /// These three byte arrays are sent exactly as stored. The job writes INIT_BYTE and ID_BYTE
        /// before the order number and NORMAL_BYTE before the receipt body.
        /// </summary>
        static readonly byte[] INIT_BYTE = { 0x1B, 0x40 };
        static readonly byte[] ID_BYTE = { 0x1D, 0X21, 0x11 };
        static readonly byte[] NORMAL_BYTE = { 0x1B, 0x61, 0x00, 0x1D, 0x21, 0x00, 0x1B, 0x45, 0x01 };

        /// <summary>
        /// Smallest ATT write payload (default MTU 23 − 3 header bytes). Larger writes are split into
        /// chunks of the negotiated payload size.
        /// </summary>
        private const int MinAttWritePayloadBytes = 20;

        /// <summary>Small gap between ATT writes helps ESC/POS stacks process long jobs without dropping frames.</summary>
        private const int InterChunkDelayMs = 2;

        /// <summary>
        /// Turns the negotiated MTU into a per-write payload size. It subtracts the 3-byte ATT
        /// header and keeps the result between 20 and 512.
        /// </summary>
        private static async Task<int> GetAttWritePayloadBytesAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            try
            {
                // 517 is only a request, and the returned MTU may be smaller.
                int mtu = await device.RequestMtuAsync(517, cancellationToken).ConfigureAwait(false);
                if (mtu < 23)
                {
                    return MinAttWritePayloadBytes;
                }

                int payload = mtu - 3;
                // For example, an MTU of 185 gives 182. An MTU of 517 gives 514, which is clamped
                // to 512.
                return System.Math.Clamp(System.Math.Max(MinAttWritePayloadBytes, payload), MinAttWritePayloadBytes, 512);
            }
            catch (Exception)
            {
                // A failed MTU request falls back to the smallest payload so the job can still be
                // written.
                return MinAttWritePayloadBytes;
            }
        }

        /// <summary>
        /// Splits value into writes of at most chunkCap bytes. For example, 45 bytes with a cap of
        /// 20 go out as 20, 20 and 5 bytes, with a 2 ms pause after the first and second writes.
        /// </summary>
        private static async Task WriteGattValueInChunksAsync(ICharacteristic characteristic, byte[] value, int maxPayloadBytes, CancellationToken cancellationToken = default)
        {
            // A null or empty value sends nothing.
            if (value == null || value.Length == 0)
            {
                return;
            }

            // Payload sizes below 20 are raised to 20, so a chunk is never smaller than the
            // minimum ATT payload.
            int chunkCap = System.Math.Max(MinAttWritePayloadBytes, maxPayloadBytes);
            // A value that fits in one chunk is written once, without copying or delay.
            if (value.Length <= chunkCap)
            {
                await characteristic.WriteAsync(value, cancellationToken).ConfigureAwait(false);
                return;
            }

            int offset = 0;
            while (offset < value.Length)
            {
                int len = System.Math.Min(chunkCap, value.Length - offset);
                byte[] slice = new byte[len];
                Buffer.BlockCopy(value, offset, slice, 0, len);
                await characteristic.WriteAsync(slice, cancellationToken).ConfigureAwait(false);
                offset += len;
                if (offset < value.Length)
                {
                    // There is no pause after the final chunk.
                    await Task.Delay(InterChunkDelayMs, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Guards every read and change of lstDevice in this class. Discovery callbacks add to the
        /// set while lookups read it.
        /// </summary>
        private static readonly object BleListLock = new object();

        /// <summary>
        /// A set, so the same device object is stored only once. Two devices can still share a
        /// name.
        /// </summary>
        public static HashSet<IDevice> lstDevice = new HashSet<IDevice>();

        /// <summary>
        /// Returns a list copied under the lock, so callers can enumerate it while scans continue.
        /// Names that repeat are listed once.
        /// </summary>
        public static IReadOnlyList<string> GetBleDeviceNames()
        {
            lock (BleListLock)
            {
                return lstDevice
                    .Select(d => d.Name)
                    .Where(n => !string.IsNullOrEmpty(n))
                    .Distinct()
                    .ToList();
            }
        }

        private static bool TryAddNamedDevice(IDevice device)
        {
            // Devices without a name, or whose name contains a colon, are never added.
            if (device == null || device.Name == null || device.Name.Contains(':') || string.IsNullOrEmpty(device.Name))
            {
                return false;
            }

            lock (BleListLock)
            {
                return lstDevice.Add(device);
            }
        }

        /// <summary>
        /// Rebuilds the device set. On Android it first needs Bluetooth permission and adds paired
        /// or connected devices. On every platform it adds named devices found during a scan of up
        /// to 15000 ms. Cancellation ends it quietly; other exceptions are only logged.
        /// </summary>
        public static async Task CreateBLEDeviceListAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                IAdapter adapter = CrossBluetoothLE.Current.Adapter;
                adapter.ScanTimeout = 15000;

                EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> deviceDiscoveredHandler = (s, e) =>
                {
                    if (e.Device != null)
                    {
                        TryAddNamedDevice(e.Device);
                    }
                };

                // Clearing first drops devices from earlier scans, so the set holds only the
                // current results.
                lock (BleListLock)
                {
                    lstDevice.Clear();
                }

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    bool isScanPermission = await AndroidPermissionHelper.RequestBluetoothAccess().ConfigureAwait(false);
                    if (!isScanPermission)
                    {
                        // Without permission the set stays empty, so every print lookup finds
                        // nothing.
                        return;
                    }

                    // Adds paired printers that are not advertising, which a scan alone would
                    // miss.
                    var list = adapter.GetSystemConnectedOrPairedDevices();
                    foreach (IDevice d in list)
                    {
                        TryAddNamedDevice(d);
                    }

                    adapter.DeviceDiscovered += deviceDiscoveredHandler;
                    try
                    {
                        await adapter.StartScanningForDevicesAsync(null, null, false, cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Removing the handler in finally keeps repeated scans from stacking
                        // handlers on the shared adapter.
                        adapter.DeviceDiscovered -= deviceDiscoveredHandler;
                    }
                    return;
                }

                adapter.DeviceDiscovered += deviceDiscoveredHandler;
                try
                {
                    await adapter.StartScanningForDevicesAsync(null, null, false, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    adapter.DeviceDiscovered -= deviceDiscoveredHandler;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        private static async Task RefreshBleDeviceListAsync()
        {
            await CreateBLEDeviceListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the first device with exactly this name, or null. If several devices share the
        /// name, which one is returned depends on the set's order.
        /// </summary>
        private static IDevice? FindDeviceByName(string printer)
        {
            lock (BleListLock)
            {
                return lstDevice.FirstOrDefault(d => d.Name == printer);
            }
        }

        /// <summary>
        /// Connects to the named printer and writes the job: init bytes, the order number, two line
        /// breaks, the body format bytes and then the body. It always disconnects afterwards.
        /// </summary>
        static async Task PrintTextOnAndroid(string printer, string text, int oid, bool isRetry = false)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding encoding = Encoding.GetEncoding("windows-1251");
            IAdapter adapter = CrossBluetoothLE.Current.Adapter;
            ConnectParameters connectParamters = new ConnectParameters(false, true);
            var targetDevice = FindDeviceByName(printer);

            try
            {
                // An unknown printer name writes nothing and raises no error.
                if (targetDevice != null)
                {
                    await adapter.ConnectToDeviceAsync(targetDevice, connectParamters);

                    int writePayload = await GetAttWritePayloadBytesAsync(targetDevice).ConfigureAwait(false);

                    IReadOnlyList<IService> services = await targetDevice.GetServicesAsync();
                    foreach (IService service in services)
                    {
                        IReadOnlyList<ICharacteristic> characteristics = await service.GetCharacteristicsAsync();
                        foreach (ICharacteristic characteristic in characteristics)
                        {
                            // The job goes to the first writable characteristic in service order
                            // only; the return below skips all the others.
                            if (characteristic.CanWrite)
                            {
                                try
                                {
                                    await WriteGattValueInChunksAsync(characteristic, INIT_BYTE, writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, ID_BYTE, writePayload);

                                    string oidStr = oid.ToString();
                                    // Only the last three digits are printed. For example, oid
                                    // 12345 prints "345" and 42 prints "42".
                                    string oidText = oidStr.Length <= 3 ? oidStr : oidStr[^3..];
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes(oidText), writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes("\r\n"), writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes("\r\n"), writePayload);

                                    await WriteGattValueInChunksAsync(characteristic, NORMAL_BYTE, writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes(text), writePayload);
                                }
                                catch (Exception)
                                {
                                    // On a write failure, it rebuilds the device list and then
                                    // calls itself once more; a second failure ends the job.
                                    if (isRetry)
                                        return;

                                    lock (BleListLock)
                                    {
                                        lstDevice.Clear();
                                    }

                                    adapter = CrossBluetoothLE.Current.Adapter;
                                    var list = adapter.GetSystemConnectedOrPairedDevices();
                                    foreach (IDevice d in list)
                                    {
                                        TryAddNamedDevice(d);
                                    }

                                    await RefreshBleDeviceListAsync().ConfigureAwait(false);

                                    // isRetry set to true makes a failure in this second attempt
                                    // return at once instead of retrying again.
                                    await PrintTextOnAndroid(printer, text, oid, true);
                                }

                                return;
                            }
                        }
                    }
                }
            }
            catch
            {
                // A failure while connecting or reading services ends the job without telling the
                // caller. The finally block still runs.
                return;
            }
            finally
            {
                // The connection is closed after every job, printed or not, so none stays open.
                if (targetDevice != null)
                    await adapter.DisconnectDeviceAsync(targetDevice);
            }
        }

        /// <summary>
        /// Same job sequence as on Android, except that it does not connect explicitly first (nor
        /// disconnect after). It relies on the device object from the scan.
        /// </summary>
        static async Task PrintTextOnWindows(string printer, string text, int oid, bool isRetry = false)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding encoding = Encoding.GetEncoding("windows-1251");

            // Uses the same name lookup as Android, so the scan must have filled the set first.
            var targetDevice = FindDeviceByName(printer);

            try
            {
                if (targetDevice != null)
                {
                    int writePayload = await GetAttWritePayloadBytesAsync(targetDevice).ConfigureAwait(false);

                    IReadOnlyList<IService> services = await targetDevice.GetServicesAsync();
                    foreach (IService service in services)
                    {
                        IReadOnlyList<ICharacteristic> characteristics = await service.GetCharacteristicsAsync();
                        foreach (ICharacteristic characteristic in characteristics)
                        {
                            if (characteristic.CanWrite)
                            {
                                try
                                {
                                    await WriteGattValueInChunksAsync(characteristic, INIT_BYTE, writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, ID_BYTE, writePayload);

                                    string oidStr = oid.ToString();
                                    string oidText = oidStr.Length <= 3 ? oidStr : oidStr[^3..];
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes(oidText), writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes("\r\n"), writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes("\r\n"), writePayload);

                                    await WriteGattValueInChunksAsync(characteristic, NORMAL_BYTE, writePayload);
                                    await WriteGattValueInChunksAsync(characteristic, encoding.GetBytes(text), writePayload);
                                }
                                catch (Exception)
                                {
                                    // One retry after a rescan; a second failure ends the job.
                                    if (isRetry)
                                        return;

                                    lock (BleListLock)
                                    {
                                        lstDevice.Clear();
                                    }

                                    // Rescans into the cleared set before the single retry.
                                    await RefreshBleDeviceListAsync().ConfigureAwait(false);

                                    await PrintTextOnWindows(printer, text, oid, true);
                                }

                                return;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Errors while reading services end the job silently.
                return;
            }
        }

        /// <summary>
        /// Android uses the connect-and-disconnect path, and every other platform uses the Windows
        /// path. Both return normally even when nothing was printed.
        /// </summary>
        public static async Task PrintRecieptOnBT(string printer, RecieptModel recieptModel)
        {
            var text = CreateTextForPrinter(recieptModel);

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await PrintTextOnAndroid(printer, text, recieptModel.Oid);
            }
            else
            {
                await PrintTextOnWindows(printer, text, recieptModel.Oid);
            }
        }

        /// <summary>
        /// Builds the receipt as CRLF-separated lines. It has the date and time, the client phone
        /// if one is set, the payment type, the numbered items and the total, followed by blank
        /// feed lines.
        /// </summary>
        public static string CreateTextForPrinter(RecieptModel recieptModel)
        {
            // A total of zero is treated as a cashback payment. Every item price is then printed
            // as 0.00.
            bool isCashback = recieptModel.Total == 0;
            string newLine = "\r\n";
            string text = String.Empty;

            // The date and time follow the current culture, unlike the amounts, which always use a
            // point.
            text += (DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()) + newLine;

            if (recieptModel.Clients != null)
            {
                text += recieptModel.Clients.Phone + newLine;
            }

            if (isCashback)
            {
                text += "Оплата: кэшбэк";
            }
            else
            {
                text += recieptModel.IsCard ? "Оплата: карта" : "Оплата: наличные";
            }

            text += newLine;
            text += "-----------------------" + newLine;

            int count = 1;

            foreach (var goods in recieptModel.ListGoods)
            {
                decimal sum = goods.Price;

                if (isCashback)
                {
                    sum = 0;
                }

                text += $"{count}.{goods.Name} {newLine}";
                // Each item is always printed as a quantity of 1. Amounts have two decimals after a
                // point, so 47.5 prints as 47.50.
                text += string.Create(CultureInfo.InvariantCulture, $"   1 шт. x {sum:0.00} ={sum:0.00} руб.{newLine}");

                // The sugar line appears only for non-zero values, and the syrup line only for
                // non-empty names.
                if (goods.Sugar != 0)
                {
                    text += $"   Сахар:  {goods.Sugar} {newLine}";
                }

                if (!String.IsNullOrEmpty(goods.Syrop))
                {
                    text += "   Сироп:  " + goods.Syrop + " " + newLine;
                }

                count++;
            }

            text += "-----------------------" + newLine;
            text += string.Create(CultureInfo.InvariantCulture, $"ВСЕГО:               {recieptModel.Total:0.00} руб.");

            // Appends blank lines so the printed text clears the paper exit.
            return text + GetSpaceDownString();
        }
        /// <summary>
        /// Starts with one break and adds PrintSpaceCount more. For example, a count of 3 gives
        /// four "\r\n " pairs. Zero or a negative count gives just one.
        /// </summary>
        public static string GetSpaceDownString()
        {
            string lenta = "\r\n ";

            int count = CommonAppHelper.PrintSpaceCount;

            if (count != 0)
            {
                for (var index = 0; index < count; index++)
                {
                    lenta += "\r\n ";
                }
            }

            return lenta;
        }
    }
}
