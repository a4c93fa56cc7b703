/*
 * Code-behind that builds the user log-in page from its XAML.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class UserLogInPage : ContentPage
    {
        public UserLogInPage()
        {
            InitializeComponent();
        }
    }
}
