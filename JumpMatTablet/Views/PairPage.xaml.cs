/*
 * Code-behind that builds the pair page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class PairPage : ContentPage
    {
        public PairPage()
        {
            InitializeComponent();
        }
    }
}
