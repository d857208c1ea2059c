/*
 * Checks and requests microphone access for a Windows app. RequestAccessAsync first brings the
 * first MAUI window to the foreground. It returns early if access already exists, then tries a
 * capability prompt, then a MediaCapture initialization. If both fail and the device-class status
 * is denied, it opens the microphone privacy settings. Every step turns exceptions into false, so
 * callers always get a bool rather than an error.
 */
namespace GarteZo.Helpers;

internal static class WindowsMicrophonePermissionHelper
{
    /// <summary>
    /// Prüft ob der Mikrofon-Zugriff bereits erlaubt ist.
    /// </summary>
    public static Task<bool> HasAccessAsync()
    {
        // Only an Allowed device-class status returns true here; any other status falls through to
        // the capability check.
        var status = Windows.Devices.Enumeration.DeviceAccessInformation
            .CreateFromDeviceClass(Windows.Devices.Enumeration.DeviceClass.AudioCapture)
            .CurrentStatus;

        if (status == Windows.Devices.Enumeration.DeviceAccessStatus.Allowed)
            return Task.FromResult(true);

        // Auch per AppCapability prüfen
        try
        {
            // Failing to create or query the capability is reported as no access instead of being
            // thrown.
            var capability = Windows.Security.Authorization.AppCapabilityAccess.AppCapability.Create(
                "microphone");
            return Task.FromResult(capability.CheckAccess() ==
                Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.Allowed);
        }
        catch
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Bringt das Fenster zum Vordergrund sodass der Windows-Dialog sichtbar wird.
    /// </summary>
    private static void ActivateForegroundWindow()
    {
        try
        {
            // MAUI-Window aktivieren
            var mauiWindow = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            // Only a platform view that is a WinUI window gets activated. A missing application,
            // window or handler leaves focus unchanged.
            if (mauiWindow?.Handler?.PlatformView is Microsoft.UI.Xaml.Window nativeWindow)
                nativeWindow.Activate();
        }
        catch { }
    }

    /// <summary>
    /// Fordert Mikrofon-Zugriff wenn noch nicht erlaubt.
    /// </summary>
    public static async Task<bool> RequestAccessAsync()
    {
        // Fenster in den Vordergrund holen damit Windows-Dialog sichtbar ist
        ActivateForegroundWindow();

        // Schon erlaubt?
        if (await HasAccessAsync())
            return true;

        // Methode 1: AppCapability.RequestAccessAsync (Windows 11)
        if (await TryRequestViaAppCapabilityAsync())
            return true;

        // Methode 2: MediaCapture.InitializeAsync triggert Dialog
        if (await TryRequestViaMediaCaptureAsync())
            return true;

        // Fallback: Einstellungen oeffnen
        var status = Windows.Devices.Enumeration.DeviceAccessInformation
            .CreateFromDeviceClass(Windows.Devices.Enumeration.DeviceClass.AudioCapture)
            .CurrentStatus;

        // Settings open only for the two denied states. Any other non-allowed status skips
        // straight to the final recheck.
        if (status == Windows.Devices.Enumeration.DeviceAccessStatus.DeniedByUser ||
            status == Windows.Devices.Enumeration.DeviceAccessStatus.DeniedBySystem)
        {
            await OpenMicrophoneSettingsAsync();
        }

        // Whatever the earlier steps did, the result is a fresh read of the current access state.
        return await HasAccessAsync();
    }

    private static async Task<bool> TryRequestViaAppCapabilityAsync()
    {
        try
        {
            var capability = Windows.Security.Authorization.AppCapabilityAccess.AppCapability.Create(
                "microphone");
            // This call may prompt the user. Any status other than Allowed yields false.
            var status = await capability.RequestAccessAsync();
            return status == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.Allowed;
        }
        catch
        {
            return false;
        }
    }

    private static async Task<bool> TryRequestViaMediaCaptureAsync()
    {
        try
        {
            var settings = new Windows.Media.Capture.MediaCaptureInitializationSettings
            {
                StreamingCaptureMode = Windows.Media.Capture.StreamingCaptureMode.Audio,
                MediaCategory = Windows.Media.Capture.MediaCategory.Communications,
                SharingMode = Windows.Media.Capture.MediaCaptureSharingMode.SharedReadOnly
            };

            // Mikrofon explizit waehlen
            var devices = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(
                Windows.Devices.Enumeration.DeviceClass.AudioCapture);
            // With no capture devices listed, AudioDeviceId stays unset. Otherwise the first
            // listed device is chosen.
            if (devices.Count > 0)
                settings.AudioDeviceId = devices[0].Id;

            // A successful initialization counts as granted access. The capture object is disposed
            // right away, so nothing is recorded.
            using var capture = new Windows.Media.Capture.MediaCapture();
            await capture.InitializeAsync(settings);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static async Task OpenMicrophoneSettingsAsync()
    {
        try
        {
            // If launching the settings URI throws, the app's own settings page is tried instead,
            // and a failure there is ignored.
            await Windows.System.Launcher.LaunchUriAsync(
                new Uri("ms-settings:privacy-microphone"));
        }
        catch
        {
            // Fallback fuer Windows 10
            try
            {
                Microsoft.Maui.ApplicationModel.AppInfo.ShowSettingsUI();
            }
            catch { }
        }
    }
}
