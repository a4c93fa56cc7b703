/*
 * Code-behind that builds the idle carousel page from its XAML.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class IdleCarouselPage : ContentPage
    {
        public IdleCarouselPage()
        {
            InitializeComponent();
        }
    }
}
