/*
 * Navigation page subclass that adds no behaviour of its own.
 */
using JumpMatTablet.Models;
using Xamarin.Forms;
namespace JumpMatTablet.Views
{
    public class LayoutNavigationPage : NavigationPage
    {
        public LayoutNavigationPage()
        { 
        }
    }
}
