using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace GarteZo.Helpers
{
    public static class AndroidPermissionHelper
    {
        /// <summary>
        /// On Android asks for the Bluetooth scan and connect permission (location before Android
        /// 12) and tells whether it was granted; other platforms need no permission.
        /// </summary>
        public static async Task<bool> RequestBluetoothAccess()
        {
            if (DeviceInfo.Platform != DevicePlatform.Android)
                return true;
            var status = await MainThread.InvokeOnMainThreadAsync(Permissions.RequestAsync<Permissions.Bluetooth>);
            return status == PermissionStatus.Granted;
        }
    }
}
