using System.Reflection;
using GarteZo.Helpers;
using GarteZo.Localization;
using GarteZo.Services;
using TorsaRix.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.LifecycleEvents;
using Plugin.BLE;

namespace GarteZo
{
    public static class MauiProgram
    {
        private const string SqliteDB = "DBGalsaren.db";

        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                })
#if WINDOWS
                .ConfigureLifecycleEvents(events =>
                {
                    events.AddWindows(windowsLifecycleBuilder =>
                    {
                        windowsLifecycleBuilder.OnWindowCreated(window =>
                        {
                            window.ExtendsContentIntoTitleBar = false;

                            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
                            var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
                            var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);

                            appWindow.TitleBar.ExtendsContentIntoTitleBar = true;
                            appWindow.TitleBar.IconShowOptions = Microsoft.UI.Windowing.IconShowOptions.ShowIconAndSystemMenu;
                            appWindow.Title = "Galsaren";

                            // open app in Maximized mode
                            if (appWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter)
                            {
                                presenter.SetBorderAndTitleBar(true, true);
                                presenter.Maximize();
                            }

                            appWindow.Closing += async (s, e) =>
                            {
                                e.Cancel = true;
                                var accept = await Application.Current.Windows[0].Page.DisplayAlertAsync(
                                    AppInfo.Current.Name,
                                    LocalizationResources.Get("Dialog_CloseAppConfirm"),
                                    LocalizationResources.Get("Dialog_Yes"),
                                    LocalizationResources.Get("Dialog_No"));

                                // close app
                                if (accept)
                                    Application.Current.Quit();
                            };
                        }); ;
                    });
                })
#endif
                ;

            builder.Services.AddMauiBlazorWebView();
            builder.Services.AddLocalization(options =>
            {
                options.ResourcesPath = string.Empty;
            });
            builder.Services.AddDevExpressBlazor();
            builder.Services.AddScoped<TorsaRix.Helpers.ISettings, GarteZo.Services.SettingsService>();
            builder.Services.AddSingleton<ISaleAudioRecorder, SaleAudioRecorder>();
            builder.Services.AddDevExpressBlazor((options) => { options.ShowValidationIcon = true; });

            // Apply the persisted UI language (or OS default) to LocalizationResources.
            AppCulture.ApplyFromStorageEarly();

            // Run platform startup in the background so the UI thread stays responsive.
            _ = Task.Run(async () => await PlatformStartupAsync());

            // Database path resolution.
            string SqLitePath;
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                SqLitePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galsaren", SqliteDB);

                if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galsaren")))
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galsaren"));
            }
            else
            {
                SqLitePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SqliteDB);
            }
            ConnectionHelper.SetSQLiteDataLayer(SqLitePath);

            // Fire-and-forget settings load.
            _ = Task.Run(async () => _ = await CommonAppHelper.GetAllSettings());

            var mauiApp = builder.Build();

            // Background BLE discovery.
            _ = MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try { await PrinterHelperBT.CreateBLEDeviceListAsync(); }
                catch (Exception) { /* BT adapter may be off or unavailable */ }
            });

            ExportPeriodicWorker.Start();

            return mauiApp;
        }

        /// <summary>
        /// Runs platform-specific startup off the UI thread.
        /// </summary>
        private static async Task PlatformStartupAsync()
        {
            DevicePairingCoordinator.ResetForSession();
            LoadCoreSettings();
            try
            {
                if (await DevicePairingStorage.HasPersistedPairingAsync())
                {
                    await GetStartDataAsync();
                    return;
                }
                await DevicePairingCoordinator.WaitForFirstPairAsync();
                await GetStartDataAsync();
            }
            finally
            {
                DevicePairingCoordinator.MarkStartupComplete();
            }
        }

        /// <summary>
        /// Reads the core service URL and API key from the embedded app settings into CommonHelper.
        /// </summary>
        private static void LoadCoreSettings()
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarteZo.appsettings.json");
            IConfiguration configuration = new ConfigurationBuilder()
                .AddJsonStream(stream)
                .Build();

            if (DeviceInfo.Platform == DevicePlatform.Android)
                CommonHelper.CoreServiceBaseUrl = configuration["AppSettings:CoreServiceBaseUrlRelease"];
            else
                CommonHelper.CoreServiceBaseUrl = configuration["AppSettings:CoreServiceBaseUrlRelease"];

            CommonHelper.CoreServiceApiKey = configuration["AppSettings:CoreServiceApiKey"];
        }

        private static async Task GetStartDataAsync()
        {
            await DevicePairingStorage.TryApplyPersistedConnectionAsync();
        }
    }
}
