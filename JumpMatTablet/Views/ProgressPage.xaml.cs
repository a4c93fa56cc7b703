/*
 * Code-behind that builds the progress page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class ProgressPage : ContentPage
    {
        public ProgressPage()
        {
            InitializeComponent();
        }
    }
}
