/*
 * Code-behind for the jump mode page. Each time the page appears, it adds an admin button bound to
 * AdminNavigateCommand when the signed-in user is an admin.
 */
using JumpMatTablet.Resx;
using JumpMatTablet.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;

namespace JumpMatTablet.Views
{
    public partial class JumpModeSelectionPage : ContentPage
    {
        public JumpModeSelectionPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(BindingContext is JumpModeSelectionPageViewModel view_model)
            {
                // Add the Admin button if we should
                if(view_model.IsSignedInUserAdmin)
                {
                    // OnAppearing runs on every return to the page, so the button is added only if
                    // no button with exactly the same text already exists.
                    if ( !bottomButtonStackLayout.Children.Any(c => c is Button && string.Compare((c as Button).Text, AppResources.JumpModeSelectionPageAdminButton, StringComparison.Ordinal) == 0))
                    {
                        Button admin_Button = new Button();
                        admin_Button.Text = AppResources.JumpModeSelectionPageAdminButton;
                        admin_Button.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        admin_Button.VerticalOptions = LayoutOptions.Center;
                        admin_Button.Command = view_model.AdminNavigateCommand;
                        bottomButtonStackLayout.Children.Add(admin_Button);
                    }
                }
            }
        }
    }
}
