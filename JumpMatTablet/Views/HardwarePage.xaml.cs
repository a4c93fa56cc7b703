/*
 * Code-behind that builds the hardware page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class HardwarePage : ContentPage
    {
        public HardwarePage()
        {
            InitializeComponent();
        }
    }
}
