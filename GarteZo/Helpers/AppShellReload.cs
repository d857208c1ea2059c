using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace GarteZo.Helpers
{
    public static class AppShellReload
    {
        /// <summary>
        /// Rebuilds the UI after a language change: on the main thread the window gets a new
        /// MainPage, whose new web view renders the pages in the culture now applied.
        /// </summary>
        public static void RestartForLanguageChange()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var app = Application.Current;
                if (app is null)
                    return;
                if (app.Windows.Count > 0)
                    app.Windows[0].Page = new MainPage();
                else
                    app.MainPage = new MainPage();
            });
        }
    }
}
