using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Utilities;
using Prism.Navigation;
using Prism.Services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JumpMatTablet.ViewModels
{
    /// <summary>
    /// This is the viewmodel for the user sign up page of the app.
    ///   This provides the functionality to sign up a user to the app.
    /// </summary>
    public class UserSignUpPageViewModel : BasePageViewModel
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
        public UserSignUpPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, IDatabaseService database_service, IDeviceInfoService device_info_service, IBluetoothService bluetooth_service, ISessionService session_service) :
            base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            m_name = string.Empty;
            m_pin = string.Empty;
            m_confirmPin = string.Empty;
            m_weight = 0.0;
            // Sign up stays disabled until a name is given and both PIN fields pass the format
            // check.
            SignUpCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await SignUp(); CommandLock = false; } }, CanSignUp);
        }

        /// <summary>
        /// confirm pin to create
        /// </summary>
        public string ConfirmPin
        {
            get { return m_confirmPin; }
            set
            {
                if (string.Compare(m_confirmPin, value, System.StringComparison.Ordinal) != 0)
                {
                    m_confirmPin = value;
                    RaisePropertyChanged(nameof(ConfirmPin));
                    ((Command)SignUpCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Determines if the user is trying to sign up as an admin
        /// </summary>
        public bool IsAdmin
        {
            get { return m_admin; }
            set
            {
                if (value != m_admin)
                {
                    m_admin = value;
                    RaisePropertyChanged(nameof(IsAdmin));
                    // The title depends on the admin flag, so it must be raised again whenever the
                    // flag changes.
                    RaisePropertyChanged(nameof(Title));
                    ((Command)BackNavigateCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// name to create
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                if (string.Compare(m_name, value, System.StringComparison.Ordinal) != 0)
                {
                    m_name = value;
                    RaisePropertyChanged(nameof(Name));
                    ((Command)SignUpCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// pin to create
        /// </summary>
        public string Pin
        {
            get { return m_pin; }
            set
            {
                if (string.Compare(m_pin, value, System.StringComparison.Ordinal) != 0)
                {
                    m_pin = value;
                    RaisePropertyChanged(nameof(Pin));
                    ((Command)SignUpCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// title of the page
        /// </summary>
        public string Title
        {
            get
            {
                if (m_admin)
                {
                    return Resx.AppResources.UserSignUpPageCreateAdminTitle;
                }
                else
                {
                    return Resx.AppResources.UserSignUpPageTitle;
                }
            }
        }

        /// <summary>
        /// weight to create
        /// </summary>
        public double Weight
        {
            // The weight is stored in grams and converted at the boundary, so the view always sees
            // the display unit.
            get { return WeightMetric.ConvertFromGrams(m_weight); }
            set
            {
                m_weight = WeightMetric.ConvertToGrams(value);
                RaisePropertyChanged(nameof(Weight));
            }
        }

        /// <summary>
        /// Determines if the back navigation can occur
        /// </summary>
        /// <returns></returns>
        public override bool CanBack()
        {
            // While creating the first admin, back is blocked, so the user can't leave the app
            // without an admin.
            return (m_admin == false) && base.CanBack();
        }

        /// <summary>
        /// Command to sign up as a user
        /// </summary>
        public System.Windows.Input.ICommand SignUpCommand { get; protected set; }
        /// <summary>
        /// Determines if user can sign up as a user
        /// </summary>
        /// <returns></returns>
        public bool CanSignUp()
        {
            // A name of only spaces fails this check; trimming happens later in SignUp.
            return !CommandLock && (string.IsNullOrWhiteSpace(m_name) == false) && PinUtilities.IsValidPin(m_pin) && PinUtilities.IsValidPin(m_confirmPin);
        }
        /// <summary>
        /// sign up as a user
        /// </summary>
        public async Task SignUp()
        {
            if (HasDatabaseService && HasDialogService && HasSessionService && HasSettings)
            {
                // Matching PINs are checked only on submit, so the button can be enabled while
                // they differ.
                if (string.Compare(m_pin, m_confirmPin, System.StringComparison.Ordinal) != 0)
                {
                    await DisplayModelDialogOk(Resx.AppResources.UserSignUpPageErrorDialogTitle, Resx.AppResources.UserSignUpPageErrorDialogPinUnconfirmedBody);
                    // Both fields are cleared, which disables the button again until they are
                    // re-entered.
                    Pin = string.Empty;
                    ConfirmPin = string.Empty;
                }
                else
                {
                    // With no version info the limit is 0, so every sign-up is refused, even the
                    // first one.
                    var athleteLimit = JumpMatVersion?.UserLimit ?? 0;
                    if (m_databaseService.AthleteCount >= athleteLimit)
                    {
                        if (await DisplayModelDialogOkCancel(Resx.AppResources.UserSignUpPageErrorDialogTitle, string.Format(Resx.AppResources.UserSignUpPageErrorDialogAthleteLimitBody, athleteLimit), Resx.AppResources.ContactEVDERIAScoreboardsButton, Resx.AppResources.GeneralDialogCancelButton))
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // The link opens only on iOS and Android; elsewhere the contact
                                // choice does nothing.
                                Device.OpenUri(new System.Uri("http://www.jumpvendor.example/contact/"));
                            }
                            else if (Device.RuntimePlatform == Device.Android)
                            {
                                Device.OpenUri(new System.Uri("http://www.jumpvendor.example/contact/"));
                            }
                        }
                    }
                    else
					{
						// The trimmed name is used for the duplicate check, for creation and for
						// sign-in, so names that differ only by outer spaces count as the same.
						string name = m_name.Trim();
                        if (m_databaseService.HasAthleteName(name))
                        {
                            await DisplayModelDialogOk(Resx.AppResources.UserSignUpPageErrorDialogTitle, string.Format(Resx.AppResources.UserSignUpPageErrorDialogNameExistsBody, name));
                        }
                        else if (m_databaseService.CreateAthlete(name, m_pin, m_weight) == true)
                        {
                            if (m_admin == true)
                            {
                                // The id is not returned by create, so it is found again by
                                // checking the new name and PIN.
                                int athlete_id = 0;
                                double athlete_weight = 0;
                                // If the lookup or the admin flag fails, the error dialog appears
                                // and the flow stops before pairing.
                                if (m_databaseService.VerifyAthlete(name, m_pin, ref athlete_id, ref athlete_weight) && m_databaseService.SetAdminAccount(athlete_id) && HasDialogService)
                                {
                                    await DisplayModelDialogOk(Resx.AppResources.UserSignUpPageAdminCreatedDialogTitle, string.Format(Resx.AppResources.UserSignUpPageAdminCreatedDialogBody, name));
                                }
                                else
                                {
                                    await DisplayModelDialogOk(Resx.AppResources.UserSignUpPageErrorDialogTitle, Resx.AppResources.UserSignUpPageErrorDialogBody);
                                    return;
                                }
                                var parameters = new NavigationParameters();
                                // This parameter is passed on so the pair page knows it is part of
                                // the first admin setup.
                                parameters.Add(PARAMETER_SIGN_UP_ADMIN, true);
                                await Navigate("PairPage", parameters);
                            }
                            else
                            {
                                // The sign-in result is ignored, so the user is taken to the mode
                                // page even if it fails and then has only guest access.
                                SignIn(name, m_pin);
                                await Navigate("JumpModeSelectionPage");
                            }
                        }
                        else
                        {
                            await DisplayModelDialogOk(Resx.AppResources.UserSignUpPageErrorDialogTitle, Resx.AppResources.UserSignUpPageErrorDialogBody);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the command lock has changed
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            base.OnCommandLockChanged();
            ((Command)SignUpCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Called when this page is being navigating to
        /// </summary>
        /// <param name="parameters">navigation parameters for the page</param>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            // The flag is reset on each arrival, so admin mode must be requested again every time.
            m_admin = false;
            // Admin mode is allowed only while no admin exists, so the parameter can't create a
            // second admin.
            if (HasDatabaseService && (m_databaseService.HasAdmin() == false) && parameters.ContainsKey(PARAMETER_SIGN_UP_ADMIN))
            {
                var admin = parameters[PARAMETER_SIGN_UP_ADMIN];
                if (admin != null)
                {
                    // The field is reset above without events, so this goes through the setter to
                    // refresh the title and back command.
                    IsAdmin = (bool)admin;
                }
            }
        }

        /// <summary>
        /// confirm pin to create
        /// </summary>
        private string m_confirmPin;
        /// <summary>
        /// name to create
        /// </summary>
        private string m_name;
        /// <summary>
        /// pin to create
        /// </summary>
        private string m_pin;
        /// <summary>
        /// weight to create
        /// </summary>
        private double m_weight;
        /// <summary>
        /// indicates that the create user should be an admin
        /// </summary>
        private bool m_admin;
        /// <summary>
        /// parameter name to identify if a sign up is for an admin
        /// </summary>
        public static string PARAMETER_SIGN_UP_ADMIN = "ParameterSignUpAdmin";
    }
}
