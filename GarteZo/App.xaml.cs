/*
 * Builds the MAUI application object and shows a single MainPage as its root.
 */
#nullable enable
namespace GarteZo
{
    using global::Microsoft.Maui.Controls;

    public partial class App : global::Microsoft.Maui.Controls.Application
    {
        public App()
        {
            this.InitializeComponent();
            this.MainPage = new MainPage();
        }
    }
}
