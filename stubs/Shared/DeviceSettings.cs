// Part of the device stand-ins (Plugin.BLE, System.Drawing.Printing, Windows), linked into each of them:
// where the simulated devices keep their output and state, and which of them are present.

/// <summary>
/// Settings of the simulated devices, read from environment variables each time.
/// </summary>
internal static class DeviceSettings
{
    /// <summary>Device names from a comma-separated environment variable; unset gives the default name.</summary>
    public static IReadOnlyList<string> Names(string variable, string defaultName) =>
        (Environment.GetEnvironmentVariable(variable) ?? defaultName)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// A file in the device folder (GARTEZO_DEVICE_OUT, else &lt;temp&gt;/gartezo-devices, created if
    /// missing); characters not allowed in file names are replaced by '_'.
    /// </summary>
    public static string File(string name)
    {
        string folder = Environment.GetEnvironmentVariable("GARTEZO_DEVICE_OUT") is { Length: > 0 } path
            ? path
            : Path.Combine(Path.GetTempPath(), "gartezo-devices");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)));
    }
}
