// Stand-in for the MAUI Windows head's platform services: on plain net10.0, DeviceInfo, AppInfo,
// Preferences, FileSystem and MainThread have no implementation, so the start gives them here.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace GarteZo.Host
{
    public static class HostPlatform
    {
        /// <summary>
        /// Gives MAUI its platform services; the app's data folder comes from GARTEZO_APPDATA
        /// (default: the user's local application data, folder GarteZo).
        /// </summary>
        public static MainDispatcher Install(string? dataDir = null)
        {
            dataDir ??= Environment.GetEnvironmentVariable("GARTEZO_APPDATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarteZo");
            Directory.CreateDirectory(Path.Combine(dataDir, "cache"));
            SetInternal(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
            SetInternal(typeof(AppInfo), "SetCurrent", new HostAppInfo());
            SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataDir, "preferences.json")));
            SetInternal(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataDir));
            var dispatcher = new MainDispatcher();
            DispatcherProvider.SetCurrent(new HostDispatcherProvider(dispatcher));
            return dispatcher;
        }

        private static void SetInternal(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, [implementation]);
    }

    internal sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => "Host";
        public string Manufacturer => "GarteZo";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.WinUI;
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    internal sealed class HostAppInfo : IAppInfo
    {
        private static readonly Version AppVersion = typeof(MauiProgram).Assembly.GetName().Version ?? new Version(1, 0);
        public string PackageName => "GarteZo";
        public string Name => "Galsaren";
        public string VersionString => AppVersion.ToString();
        public Version Version => AppVersion;
        public string BuildString => AppVersion.Build.ToString();
        /// <summary>Opens the app's page in Windows settings, through the launcher.</summary>
        public void ShowSettingsUI() => _ = Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:appsfeatures-app"));
        /// <summary>
        /// Always Light here, while MAUI's AppInfo reports the theme the system is set to.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    internal sealed class HostFileSystem(string dataDir) : IFileSystem
    {
        public string CacheDirectory => Path.Combine(dataDir, "cache");
        public string AppDataDirectory => dataDir;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>Preferences kept as JSON strings in one file, written on every change.</summary>
    internal sealed class FilePreferences : IPreferences
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public FilePreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? [] : [];
        }

        private static string Key(string key, string? sharedName) => string.IsNullOrEmpty(sharedName) ? key : sharedName + "/" + key;

        public bool ContainsKey(string key, string? sharedName = null) { lock (values) return values.ContainsKey(Key(key, sharedName)); }

        public void Remove(string key, string? sharedName = null) { lock (values) { values.Remove(Key(key, sharedName)); Save(); } }

        public void Clear(string? sharedName = null)
        {
            lock (values)
            {
                foreach (var key in values.Keys.Where(k => string.IsNullOrEmpty(sharedName) ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                    values.Remove(key);
                Save();
            }
        }

        /// <summary>
        /// Any value JSON can write is stored here, while MAUI's Preferences supports only basic
        /// types, strings and DateTime and throws NotSupportedException for others.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null)
        {
            lock (values)
            {
                if (value is null) values.Remove(Key(key, sharedName));
                else values[Key(key, sharedName)] = JsonSerializer.Serialize(value);
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (values)
                return values.TryGetValue(Key(key, sharedName), out var json) ? JsonSerializer.Deserialize<T>(json)! : defaultValue;
        }

        private void Save() => File.WriteAllText(path, JsonSerializer.Serialize(values));
    }

    /// <summary>The UI thread of the head: one thread that runs what is dispatched to it, in order.</summary>
    public sealed class MainDispatcher : IDispatcher
    {
        private readonly BlockingCollection<Action> queue = [];
        private readonly Thread thread;

        public MainDispatcher()
        {
            thread = new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) Run(action); }) { IsBackground = true, Name = "MainThread" };
            thread.Start();
        }

        private static void Run(Action action)
        {
            try { action(); }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        public bool Dispatch(Action action) { queue.Add(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new MainDispatcherTimer(this);

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Dispatch(() => { try { done.SetResult(func()); } catch (Exception ex) { done.SetException(ex); } });
            return done.Task;
        }
    }

    internal sealed class MainDispatcherTimer(MainDispatcher dispatcher) : IDispatcherTimer
    {
        private Timer? timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;

        public void Start() => timer ??= new Timer(_ => dispatcher.Dispatch(() =>
        {
            Tick?.Invoke(this, EventArgs.Empty);
            if (!IsRepeating) Stop();
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);

        public void Stop() { timer?.Dispose(); timer = null; }
    }

    internal sealed class HostDispatcherProvider(MainDispatcher dispatcher) : IDispatcherProvider
    {
        /// <summary>
        /// Every thread gets the main dispatcher here, while MAUI's provider gives null on a thread
        /// that has none, such as a pool thread.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => dispatcher;
    }
}
