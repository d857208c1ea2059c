/*
 * Checks and requests microphone permission on Android and Windows. On any other platform every
 * call returns false or does nothing. Requests run on the main thread. Every exception is caught
 * and turned into false or a log line.
 */
#nullable enable

using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace GarteZo.Helpers
{
    public static class RecordingPermissionHelper
    {
        public static bool IsSupported =>
            DeviceInfo.Platform == DevicePlatform.Android ||
            DeviceInfo.Platform == DevicePlatform.WinUI;

        public static async Task RequestAtStartupAsync()
        {
            if (IsSupported == false)
            {
                return;
            }

            try
            {
                await RequestMicrophoneAsync();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Marshals the request onto the main thread and returns its result. Unsupported platforms
        /// get false without a prompt.
        /// </summary>
        public static Task<bool> RequestMicrophoneAsync(bool userInitiated = false)
        {
            if (IsSupported == false)
            {
                return Task.FromResult(false);
            }

            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                return RequestMicrophoneCoreAsync(userInitiated);
            });
        }

        private static async Task<bool> RequestMicrophoneCoreAsync(bool userInitiated)
        {
            try
            {
                // If the request is not user-initiated and access is already granted, it returns
                // true without prompting. A user-initiated call always requests.
                if (userInitiated == false && await HasMicrophoneAccessAsync())
                {
                    return true;
                }

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return await Permissions.RequestAsync<Permissions.Microphone>() == PermissionStatus.Granted;
                }

                // Every supported platform other than Android is handled by the Windows helper.
                return await WindowsMicrophonePermissionHelper.RequestAccessAsync();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

                return false;
            }
        }

        public static async Task<bool> HasMicrophoneAccessAsync()
        {
            if (IsSupported == false)
            {
                return false;
            }

            try
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return await Permissions.CheckStatusAsync<Permissions.Microphone>() == PermissionStatus.Granted;
                }

                return await WindowsMicrophonePermissionHelper.HasAccessAsync();
            }
            catch
            {
                // A failed check counts as no access.
                return false;
            }
        }
    }
}
