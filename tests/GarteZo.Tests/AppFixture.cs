using Bunit;
using CoreService;
using GarteZo.Helpers;
using GarteZo.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TorsaRix.Enums;
using TorsaRix.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarteZo.Tests;

[CollectionDefinition("App")]
public sealed class AppCollection : ICollectionFixture<AppFixture> { }

/// <summary>
/// The program as the start joins it: the core-service stand-in on loopback, the app built by
/// MauiProgram through the start, and a temporary folder for the database, preferences and devices.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public const string PairCode = "GARTE2024";
    public string Dir { get; } = Directory.CreateTempSubdirectory("gartezo-tests-").FullName;
    public string DeviceDir => Path.Combine(Dir, "devices");
    public string CoreUrl { get; private set; } = "http://127.0.0.1:0";
    public WebApplication? Core { get; private set; }
    public MauiApp App { get; private set; } = default!;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("GARTEZO_DEVICE_OUT", DeviceDir);
        await StartCoreAsync();
        App = await HostStart.StartAppAsync(Path.Combine(Dir, "appdata"));
        // MauiProgram reads the embedded address in the background; the tests' server replaces it.
        while (CommonHelper.CoreServiceBaseUrl == null) await Task.Delay(10);
        CommonHelper.CoreServiceBaseUrl = CoreUrl;
    }

    public async Task DisposeAsync() => await StopCoreAsync();

    /// <summary>Starts the core-service stand-in (again on the same port once it had one).</summary>
    public async Task StartCoreAsync()
    {
        Core = CoreServiceHost.Create(["--urls", CoreUrl, "--TelegramLog", Path.Combine(Dir, "telegram.log")]);
        await Core.StartAsync();
        CoreUrl = Core.Urls.First();
    }

    public async Task StopCoreAsync()
    {
        if (Core == null) return;
        await Core.StopAsync();
        await Core.DisposeAsync();
        Core = null;
    }

    /// <summary>The core service back at its seed.</summary>
    public async Task RestartCoreAsync()
    {
        await StopCoreAsync();
        await StartCoreAsync();
    }

    /// <summary>What the core-service stand-in holds: its seed and what was posted to it.</summary>
    public CoreServiceData CoreData => Core!.Services.GetRequiredService<CoreServiceData>();

    /// <summary>
    /// A fresh local database; with a work point, the device is paired and the work point is saved
    /// and imported as Index does it.
    /// </summary>
    public async Task PrepareAsync(int? barNameOid = 1)
    {
        ConnectionHelper.SetSQLiteDataLayer(Path.Combine(Dir, $"app-{Guid.NewGuid():N}.db"));
        if (barNameOid == null) return;
        if (!await DevicePairingStorage.HasPersistedPairingAsync())
        {
            await DevicePairingStorage.SaveAsync(await CoreServiceApi.ClaimDevicePairAsync(PairCode, "tests"));
            DevicePairingCoordinator.SignalFirstPairCompleted();
        }
        await DevicePairingCoordinator.WaitForStartupCompleteAsync();
        using (var scope = App.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<ISettings>().SetSettingValue(EnSettingName.BarNameOid, barNameOid.Value);
        CommonAppHelper.BarNameOid = barNameOid.Value;
        await CommonAppHelper.GetAllSettings();
        var (error, messages) = await ImportHelper.GetAllBaseTableFromSQLServer();
        Assert.False(error, string.Join("; ", messages));
    }

    /// <summary>A bunit context holding the services the app registered, as the start hands them on.</summary>
    public BunitContext NewContext()
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        HostStart.AddAppServices(ctx.Services, App);
        return ctx;
    }

    /// <summary>What the simulated printer or device wrote to its file, or empty.</summary>
    public string DeviceFile(string name)
    {
        var path = Path.Combine(DeviceDir, name);
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }
}
