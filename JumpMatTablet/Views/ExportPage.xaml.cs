/*
 * Code-behind for the export page that forwards list taps and export button clicks to
 * ExportPageViewModel commands. The export request carries the button's position and size.
 */
using JumpMatTablet.Models;
using JumpMatTablet.ViewModels;
using System;
using Xamarin.Forms;
namespace JumpMatTablet.Views
{
    public partial class ExportPage : ContentPage
    {
        public ExportPage()
        {
            InitializeComponent();
        }

        void onItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps without an item are ignored; the others are passed to UserSelectedCommand.
            if (e.Item != null)
            {
                ((JumpMatTablet.ViewModels.ExportPageViewModel)BindingContext).UserSelectedCommand.Execute(e.Item);
            }
        }
        void Handle_ExportButtonClicked(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (null != button)
            {
                double x = 0;
                double y = 0;
                // The rectangle is the summed position from GetScreenCoordinates plus the button's
                // own width and height.
                GetScreenCoordinates(button, out x, out y);
                ((JumpMatTablet.ViewModels.ExportPageViewModel)BindingContext).ExportCommand.Execute(new Rectangle(x, y, button.Bounds.Width, button.Bounds.Height));
            }
        }

        /// <summary>
        /// Adds the X and Y of each ancestor up to and including the first one whose parent is App.
        /// For example, a button at (10,20) in a layout at (100,50) on a page at (0,0) under App
        /// gives (110,70). Each ancestor is cast to VisualElement.
        /// </summary>
        public void GetScreenCoordinates(VisualElement view, out double x, out double y)
        {
            x = view.X;
            y = view.Y;
            if (view.Parent.GetType() != typeof(App))
            {
                VisualElement parent = (VisualElement)view.Parent;
                while (parent != null)
                {
                    x += parent.X;
                    y += parent.Y;
                    if (parent.Parent.GetType() == typeof(App))
                    {
                        parent = null;
                    }
                    else
                    {
                        parent = (VisualElement)parent.Parent;
                    }
                }
            }
        }
    }
}
