/*
 * Code-behind that builds the settings page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
