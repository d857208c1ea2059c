/*
 * A content page whose constructor builds its layout from the paired XAML markup.
 */
#nullable enable
namespace GarteZo
{
    using global::Microsoft.Maui.Controls;

    public partial class MainPage : global::Microsoft.Maui.Controls.ContentPage
    {
        public MainPage()
        {
            this.InitializeComponent();
        }
    }
}
