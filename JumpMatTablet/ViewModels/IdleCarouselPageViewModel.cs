using Bluetooth = JumpMatTablet.Bluetooth;
using Database = JumpMatTablet.Database;
using DependencyServices = JumpMatTablet.DependencyServices;
using Navigation = Prism.Navigation;
using Session = JumpMatTablet.Session;
using Resx = JumpMatTablet.Resx;
using System;
using System.Windows.Input;
using Utilities = JumpMatTablet.Utilities;

namespace JumpMatTablet.ViewModels
{
    public class IdleCarouselPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Initialises a new instance of the IdleCarouselPageViewModel class.
        /// </summary>
        /// <param name="navigationService">Navigation service for which to return to navigate to pages\screens with.</param>
        /// <param name="dialog_service">Dialog service for which to return to access dialogs UI for the specific platform.</param>
        /// <param name="database_service">Database service for access to the applications internal data.</param>
        /// <param name="device_info_service">Device info service for access to the device's information and specific platform variables and measurements.</param>
        /// <param name="bluetooth_service">Bluetooth service for Bluetooth related activity.</param>
        /// <param name="session_service">Session service for access to the user signed in.</param>
        public IdleCarouselPageViewModel(Navigation.INavigationService navigationService, Prism.Services.IPageDialogService dialog_service, Database.Services.IDatabaseService database_service, DependencyServices.IDeviceInfoService device_info_service, Bluetooth.Services.IBluetoothService bluetooth_service, Session.Services.ISessionService session_service)
            : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            this.TapCommand = new Xamarin.Forms.Command(async () =>
            {
                if (!this.CommandLock)
                {
                    this.CommandLock = true;
                    // The lock is released once navigation has finished.
                    await this.NavigateUserTypeSelectionPage();
                    this.CommandLock = false;
                }
            });
        }

        /// <summary>
        /// Gets an tap command reference.
        /// </summary>
        public ICommand TapCommand
        {
            get;
            protected set;
        }
        /// <summary>
        /// Navigates for the user type selection page.
        /// </summary>
        public async System.Threading.Tasks.Task NavigateUserTypeSelectionPage()
        {
            await this.NavigateClearStack("UserTypeSelectionPage");
        }
    }
}
