/*
 * Code-behind that builds the user sign-up page from its XAML.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class UserSignUpPage : ContentPage
    {
        public UserSignUpPage()
        {
            InitializeComponent();
        }
    }
}
