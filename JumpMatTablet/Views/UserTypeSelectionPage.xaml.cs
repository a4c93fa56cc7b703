/*
 * Code-behind that builds the user-type selection page from its XAML.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class UserTypeSelectionPage : ContentPage
    {
        public UserTypeSelectionPage()
        {
            InitializeComponent();
        }
    }
}
