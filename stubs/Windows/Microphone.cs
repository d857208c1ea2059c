// Stands in for Windows.Devices.Enumeration (DeviceAccessInformation, DeviceInformation) and
// Windows.Security.Authorization.AppCapabilityAccess (AppCapability) for the simulated microphone.
using Windows.Devices.Enumeration;

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        AudioCapture
    }

    public enum DeviceAccessStatus
    {
        Unspecified,
        Allowed,
        DeniedByUser,
        DeniedBySystem
    }

    /// <summary>
    /// The app's access to a class of devices.
    /// </summary>
    public sealed class DeviceAccessInformation
    {
        private DeviceAccessInformation()
        {
        }

        public static DeviceAccessInformation CreateFromDeviceClass(DeviceClass deviceClass) => new DeviceAccessInformation();

        public DeviceAccessStatus CurrentStatus => SimulatedMicrophone.Status;
    }

    /// <summary>
    /// A device of the system.
    /// </summary>
    public sealed class DeviceInformation
    {
        internal DeviceInformation(string id)
        {
            Id = id;
        }

        public string Id { get; }

        /// <summary>Lists the devices of a class: the one simulated microphone.</summary>
        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass) =>
            Task.FromResult<IReadOnlyList<DeviceInformation>>(new[] { new DeviceInformation(SimulatedMicrophone.Id) });
    }

    /// <summary>
    /// The one microphone. Its access starts unspecified and the first request grants it; the
    /// status is kept in microphone-access.txt in GARTEZO_DEVICE_OUT so that it survives a restart
    /// (writing DeniedByUser there simulates a user who said no).
    /// </summary>
    internal static class SimulatedMicrophone
    {
        public const string Id = "simulated-microphone-0";

        private static readonly object Gate = new object();

        private static string StateFile => DeviceSettings.File("microphone-access.txt");

        public static DeviceAccessStatus Status =>
            File.Exists(StateFile) && Enum.TryParse(File.ReadAllText(StateFile).Trim(), out DeviceAccessStatus status)
                ? status
                : DeviceAccessStatus.Unspecified;

        /// <summary>The consent prompt: an unanswered request is allowed, an earlier answer stands.</summary>
        public static DeviceAccessStatus Request()
        {
            lock (Gate)
            {
                if (Status == DeviceAccessStatus.Unspecified)
                {
                    File.WriteAllText(StateFile, nameof(DeviceAccessStatus.Allowed));
                }

                return Status;
            }
        }
    }
}

namespace Windows.Security.Authorization.AppCapabilityAccess
{
    public enum AppCapabilityAccessStatus
    {
        UserPromptRequired,
        Allowed,
        DeniedByUser
    }

    /// <summary>
    /// A capability of the app; only "microphone" exists.
    /// </summary>
    public sealed class AppCapability
    {
        private AppCapability()
        {
        }

        public static AppCapability Create(string capabilityName) =>
            capabilityName == "microphone"
                ? new AppCapability()
                : throw new ArgumentException($"Unknown capability '{capabilityName}'.", nameof(capabilityName));

        public AppCapabilityAccessStatus CheckAccess() => ToCapabilityStatus(SimulatedMicrophone.Status);

        /// <summary>Shows the consent prompt if access was never answered.</summary>
        public Task<AppCapabilityAccessStatus> RequestAccessAsync() => Task.FromResult(ToCapabilityStatus(SimulatedMicrophone.Request()));

        private static AppCapabilityAccessStatus ToCapabilityStatus(DeviceAccessStatus status) => status switch
        {
            DeviceAccessStatus.Allowed => AppCapabilityAccessStatus.Allowed,
            DeviceAccessStatus.Unspecified => AppCapabilityAccessStatus.UserPromptRequired,
            _ => AppCapabilityAccessStatus.DeniedByUser
        };
    }
}
