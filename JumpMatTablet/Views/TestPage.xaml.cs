/*
 * Code-behind that builds the test page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();
        }
    }
}
