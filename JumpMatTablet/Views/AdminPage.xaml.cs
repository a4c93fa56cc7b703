/*
 * Code-behind that builds the admin page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class AdminPage : ContentPage
    {
        public AdminPage()
        {
            InitializeComponent();
        }
    }
}
