using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Session.Services;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace JumpMatTablet.ViewModels
{
    /// <summary>
    /// This is the viewmodel for the user type selection page of the app.
    ///   This provides the functionality to navigate to the primary pages:
    ///     user log in
    ///     user sign up
    ///     guest
    /// </summary>
    public class UserTypeSelectionPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Constructor providing default values
        /// </summary>
        /// <param name="navigationService">navigation service to be provided by the Prism framework (not IoC)</param>
        /// <param name="dialog_service">dialog service to be provided by the Prism framework (not IoC)</param>
        /// <param name="database_service">database service to be provided by the Prism IoC</param>
        /// <param name="device_info_service">device info service to be provided by the Prism IoC</param>
        /// <param name="bluetooth_service">bluetooth service to be provided by the Prism IoC</param>
        /// <param name="session_service">session service to be provided by the Prism IoC</param>
        public UserTypeSelectionPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, IDatabaseService database_service, IDeviceInfoService device_info_service, IBluetoothService bluetooth_service, ISessionService session_service) :
            base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            // The lock is set before the await and cleared after it, so a second tap while
            // navigation is pending does nothing, and the can-execute delegate disables all three
            // buttons until it ends.
            GuestNavigateCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await GuestNavigate(); CommandLock = false; } }, () => { return !CommandLock; });
            UserLogInCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await UserLogIn(); CommandLock = false; } }, () => { return !CommandLock; });
            UserSignUpCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await UserSignUp(); CommandLock = false; } }, () => { return !CommandLock; });
        }

        /// <summary>
        /// Called when the command lock has changed
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            // Each command caches its can-execute state, so every command that reads CommandLock
            // must be re-queried here or its button stays disabled after the lock clears.
            base.OnCommandLockChanged();
            ((Command)GuestNavigateCommand).ChangeCanExecute();
            ((Command)UserLogInCommand).ChangeCanExecute();
            ((Command)UserSignUpCommand).ChangeCanExecute();
        }

        /// <summary>
        /// command to navigate to the guest page
        /// </summary>
        public System.Windows.Input.ICommand GuestNavigateCommand { get; protected set; }
        /// <summary>
        /// navigate to the guest page
        /// </summary>
        public async System.Threading.Tasks.Task GuestNavigate()
        {
            // Guests go straight to the mode page without signing in, so the data, progress,
            // export and admin buttons there stay disabled.
            await Navigate("JumpModeSelectionPage");
        }

        /// <summary>
        /// command to navigate to the user login page
        /// </summary>
        public System.Windows.Input.ICommand UserLogInCommand { get; protected set; }
        /// <summary>
        /// navigate to the user log in page
        /// </summary>
        public async System.Threading.Tasks.Task UserLogIn()
        {
            await Navigate("UserLogInPage");
        }

        /// <summary>
        /// command to navigate to the user sign up page
        /// </summary>
        public System.Windows.Input.ICommand UserSignUpCommand { get; protected set; }
        /// <summary>
        /// navigate to the user sign up page
        /// </summary>
        public async System.Threading.Tasks.Task UserSignUp()
        {
            // If any required service or the settings are missing, nothing happens and no dialog
            // is shown.
            if (HasDatabaseService && HasDialogService && HasSessionService && HasSettings)
            {
                // With no version info the limit falls back to 0, and any count of 0 or more meets
                // it, so sign-up is refused until a version is known.
                var athleteLimit = JumpMatVersion?.UserLimit ?? 0;
                // The limit is checked here before leaving the page and checked again when the
                // sign-up is submitted.
                if (m_databaseService.AthleteCount >= athleteLimit)
                {
                    // The contact link opens only when the first (contact) button is chosen;
                    // cancel leaves the user on this page.
                    if (await DisplayModelDialogOkCancel(Resx.AppResources.UserSignUpPageErrorDialogTitle, string.Format(Resx.AppResources.UserSignUpPageErrorDialogAthleteLimitBody, athleteLimit), Resx.AppResources.ContactEVDERIAScoreboardsButton, Resx.AppResources.GeneralDialogCancelButton))
                    {
                        // Only iOS and Android open the link; on any other platform the contact
                        // button does nothing.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Device.OpenUri(new System.Uri(CONTACT_EVDERIA_SCOREBOARDS_URL));
                        }
                        else if (Device.RuntimePlatform == Device.Android)
                        {
                            Device.OpenUri(new System.Uri(CONTACT_EVDERIA_SCOREBOARDS_URL));
                        }
                    }
                }
                else
                {
                    // Below the limit the sign-up page is opened with no parameters, so it never
                    // starts in admin mode from here.
                    await Navigate("UserSignUpPage");
                }
            }
        }
    }
}
