using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Models;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Utilities;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace JumpMatTablet.ViewModels
{
    /// <summary>
    /// This is the viewmodel for the user login page of the app.
    ///   This provides the functionality to log in a user to the app.
    /// </summary>
    public class UserLogInPageViewModel : BasePageViewModel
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
        public UserLogInPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, IDatabaseService database_service, IDeviceInfoService device_info_service, IBluetoothService bluetooth_service, ISessionService session_service) :
            base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            // The PIN starts empty so that CanLogIn is false until a valid PIN is entered.
            m_pin = string.Empty;
            m_athletes = new List<Athlete>();
            m_selectedAthlete = null;

            // Log in stays disabled until an athlete is chosen and the PIN passes
            // PinUtilities.IsValidPin.
            LogInCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await LogIn(); CommandLock = false; }; }, CanLogIn);
        }

        /// <summary>
        /// reported list of athletes that can be selected from
        /// </summary>
        public IEnumerable<Athlete> AthleteList => m_athletes;

        /// <summary>
        /// pin to log in
        /// </summary>
        public string Pin
        {
            get { return m_pin; }
            set
            {
                // The comparison is ordinal, so only a real change raises the events and re-checks
                // the command.
                if (string.Compare(m_pin, value, System.StringComparison.Ordinal) != 0)
                {
                    m_pin = value;
                    RaisePropertyChanged(nameof(Pin));
                    ((Command)LogInCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// selected athlete to log in
        /// </summary>
        public Athlete SelectedAthlete
        {
            get { return m_selectedAthlete; }
            set
            {
                // A null value is ignored, so a picker clearing its selection can't unset the
                // athlete; only OnNavigatedTo resets it.
                if ((value != null) && (m_selectedAthlete != value))
                {
                    m_selectedAthlete = value;
                    RaisePropertyChanged(nameof(SelectedAthlete));
                    ((Command)LogInCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Determines if an athlete has been selected
        /// </summary>
        /// <returns></returns>
        private bool HasSelectedAthlete => SelectedAthlete != null;
        /// <summary>
        /// Command to have the user log in
        /// </summary>
        public System.Windows.Input.ICommand LogInCommand { get; protected set; }
        /// <summary>
        /// Determines if the user can log in
        /// </summary>
        /// <returns></returns>
        public bool CanLogIn()
        {
            // The PIN is checked for format only here; whether it matches the athlete is decided
            // in SignIn.
            return !CommandLock && HasSelectedAthlete && PinUtilities.IsValidPin(m_pin);
        }
        /// <summary>
        /// user attempts to log in
        /// </summary>
        public async System.Threading.Tasks.Task LogIn()
        {
            if (HasDatabaseService && HasDialogService && HasSessionService && HasSettings)
            {
                // SignIn is given the athlete's name, not an id, so it relies on names being
                // unique, which sign-up enforces.
                if (SignIn(SelectedAthlete.Name, m_pin))
                {
                    await Navigate("JumpModeSelectionPage");
                }
                else
                {
                    await DisplayModelDialogOk(Resx.AppResources.UserLogInPageErrorDialogTitle, Resx.AppResources.UserLogInPageErrorDialogBody);
                    // After a failed attempt the PIN is cleared, which disables log in until a new
                    // PIN is typed.
                    Pin = string.Empty;
                }
			}
        }

        /// <summary>
        /// Called when the command lock has changed
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            base.OnCommandLockChanged();
            ((Command)LogInCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Called when this page is being navigated to
        /// </summary>
        /// <param name="parameters">navigation parameters for the page</param>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            if (HasDatabaseService)
            {
                // The list is re-read on every arrival, so athletes added since the last visit
                // appear.
                m_athletes = m_databaseService.ReadAthletes().Select((Database.Models.Athlete a) => new Athlete(a)).ToList();
                // The sort uses culture-aware comparison, unlike the ordinal PIN checks.
                m_athletes.Sort((Athlete a, Athlete b) => { return string.Compare(a.Name, b.Name); });
            }
            else
            {
                m_athletes = new List<Athlete>();
            }
            // The field is set directly because the setter ignores null; this clears any stale
            // choice from an earlier visit.
            m_selectedAthlete = null;
            RaisePropertyChanged(nameof(AthleteList));
            RaisePropertyChanged(nameof(SelectedAthlete));
            ((Command)LogInCommand).ChangeCanExecute();
        }

        /// <summary>
        /// athletes that can log in
        /// </summary>
        private List<Athlete> m_athletes;
        /// <summary>
        /// pin that the user enters
        /// </summary>
        private string m_pin;
        /// <summary>
        /// selected athlete
        /// </summary>
        private Athlete m_selectedAthlete;
    }
}
