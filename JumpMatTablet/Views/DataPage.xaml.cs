/*
 * Code-behind that builds the data page from its XAML markup.
 */
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class DataPage : ContentPage
    {
        public DataPage()
        {
            InitializeComponent();
        }
    }
}
