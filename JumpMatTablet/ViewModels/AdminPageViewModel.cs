using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Models;
using JumpMatTablet.Resx;
using JumpMatTablet.Session.Services;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JumpMatTablet.ViewModels
{
    /// <summary>
    /// View Model for Admin Page
    /// </summary>
    public class AdminPageViewModel : BasePageViewModel
    {
        private List<Athlete>       m_athletes = new List<Athlete>();
        private Athlete             m_selectedAthlete = null;
        private Int32               m_userCount = 0;
        private Int32               m_testCount = 0;
        private Int32               m_jumpCount = 0;

        /// <summary>
        /// View model constructor
        /// </summary>
        /// <param name="navigationService">An Rpism Navigation Service</param>
        /// <param name="dialog_service">An instance of the Prism page dialog service</param>
        /// <param name="database_service">A database service interface</param>
        /// <param name="device_info_service">An instance of a device information service</param>
        /// <param name="bluetooth_service">An instance of a bluetooth service</param>
        /// <param name="session_service">An instance of a session service</param>
        public AdminPageViewModel(
                    INavigationService      navigationService,
                    IPageDialogService      dialog_service,
                    IDatabaseService        database_service,
                    IDeviceInfoService      device_info_service,
                    IBluetoothService       bluetooth_service,
                    ISessionService         session_service)
        : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {

            // The lock is rechecked inside each action because CanExecute may be stale when a tap
            // arrives. While any action runs, every admin command is blocked.
            DeleteAllAthleteDataCommand = new Command(async () => {
                                            if (!CommandLock)
                                            {
                                                CommandLock = true;
                                                await DeleteAllAthleteData();
                                                CommandLock = false;
                                            }
                                          },
                                          () => { return CanDeleteAllAthleteData(); });

            SelectedUserDataCommand = new Command(async () => {
                                            if (!CommandLock)
                                            {
                                                CommandLock = true;
                                                await SelectedUserData();
                                                CommandLock = false;
                                            }
                                          },
                                          () => { return CanSelectedUserData(); });

            SelectedUserDeleteCommand = new Command(async () => {
                                            if (!CommandLock)
                                            {
                                                CommandLock = true;
                                                await SelectedUserDelete();
                                                CommandLock = false;
                                            }
                                          },
                                          () => { return CanSelectedUserDelete(); });


            SettingsNavigateCommand = new Command(async () => {
                                            if (!CommandLock)
                                            {
                                                CommandLock = true;
                                                await SettingsNavigate();
                                                CommandLock = false;
                                            }
                                          },
                                          () => { return !CommandLock; });

            HardwareNavigateCommand = new Command(async () => {
                                            if (!CommandLock)
                                            {
                                                CommandLock = true;
                                                await HardwareNavigate();
                                                CommandLock = false;
                                            }
                                          },
                                          () => { return !CommandLock; });

            PairNavigateCommand = new Command(async () => {
                                            if (!CommandLock)
                                            {
                                                CommandLock = true;
                                                await PairNavigate();
                                                CommandLock = false;
                                            }
                                          },
                                          () => { return !CommandLock; });
        }

        /// <summary>
        /// Enumeration of athletes
        /// </summary>
        public IEnumerable<Athlete> AthleteList
        {
            get { return m_athletes; }
        }

        /// <summary>
        /// Gets and sets the selected athlete
        /// </summary>
        public Athlete SelectedAthlete
        {
            get
            {
                return m_selectedAthlete;
            }

            set
            {
                // Null is ignored, so only LoadAthletes clears the selection.
                if ((value != null) && (m_selectedAthlete != value))
                {
                    m_selectedAthlete = value;

                    RaisePropertyChanged("SelectedAthlete");

                    ((Command)SelectedUserDataCommand).ChangeCanExecute();
                    ((Command)SelectedUserDeleteCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets the formatted athlete user count
        /// </summary>
        public String UserCount
        {
            // Shows the current count against JumpMatVersion.UserLimit.
            get { return String.Format(AppResources.AdminPageUsersLabel, m_userCount, JumpMatVersion.UserLimit); }
        }

        /// <summary>
        /// Gets the formatted test count
        /// </summary>
        public String TestCount
        {
            get { return String.Format(AppResources.AdminPageTestsLabel, m_testCount); }
        }

        /// <summary>
        /// Gets the formatted jump count
        /// </summary>
        public String JumpCount
        {
            get { return String.Format(AppResources.AdminPageJumpsLabel, m_jumpCount); }
        }

        /// <summary>
        /// Indicates if there is a selected athlete
        /// </summary>
        private Boolean HasSelectedAthlete
        {
            get { return (SelectedAthlete != null); }
        }

        /// <summary>
        /// Gets the formatted paired device
        /// </summary>
        public String PairedName
        {
            get { return String.Format(AppResources.AdminPageDeviceNameLabel, PairedDeviceName); }
        }

        /// <summary>
        /// Gets the formatted version
        /// </summary>
        public String PairedVersion
        {
            get { return String.Format(AppResources.AdminPageVersionLabel, JumpMatVersion.Name); }
        }

        /// <summary>
        /// Command to delete all athlete data
        /// </summary>
        public ICommand DeleteAllAthleteDataCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Check the command to delete all athlete data (paired admin only)
        /// </summary>
        public Boolean CanDeleteAllAthleteData()
        {
            return !CommandLock && IsSignedInUserAdmin;
        }

        /// <summary>
        /// Delete all athlete data
        /// </summary>
        public async Task DeleteAllAthleteData()
        {
            // Repeats the admin check from CanExecute so that calling the method directly cannot
            // bypass it.
            if (IsSignedInUserAdmin)
            {
                if (HasDatabaseService && HasDialogService)
                {
                    if (await DisplayModelDialogOkCancel(AppResources.AdminPageDeleteAllAthleteDataDialogTitle, AppResources.AdminPageDeleteAllAthleteDataDialogMessage))
                    {
                        // LoadAthletes rereads the athletes and the totals afterward, so the
                        // displayed counts reflect what the database still holds.
                        m_databaseService.DeleteAllAthleteData();
                        LoadAthletes();
                    }
                }
            }
        }

        /// <summary>
        /// Command to navigate to the data page for the selected athlete (paired admin only)
        /// </summary>
        public ICommand SelectedUserDataCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Check the command to navigate to the data page for the selected athlete (paired admin only)
        /// </summary>
        public Boolean CanSelectedUserData()
        {
            return !CommandLock && IsSignedInUserAdmin && HasSelectedAthlete;
        }

        /// <summary>
        /// Navigate to the data page for the selected athlete
        /// </summary>
        public async Task SelectedUserData()
        {
            if (IsSignedInUserAdmin && HasSelectedAthlete)
            {
                var parameters = new NavigationParameters();
                // The id is boxed as Int32, which DataPageViewModel casts back. Any change to the
                // Id type must be matched there.
                parameters.Add(DataPageViewModel.PARAMETER_NAME_DATA_USER_ID, SelectedAthlete.Id);

                await Navigate("DataPage", parameters);
            }
        }

        /// <summary>
        /// Command to delete the selected athlete (paired admin only)
        /// </summary>
        public ICommand SelectedUserDeleteCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Check the command to delete the selected athlete (paired admin only)
        /// </summary>
        public Boolean CanSelectedUserDelete()
        {
            // An admin cannot delete their own athlete record.
            return !CommandLock && IsSignedInUserAdmin && HasSelectedAthlete && (SelectedAthlete.Id != SignedInUserDatabaseId);
        }

        /// <summary>
        /// Delete the selected athlete (paired admin only)
        /// </summary>
        public async Task SelectedUserDelete()
        {
            if (IsSignedInUserAdmin && HasSelectedAthlete)
            {
                if (HasDatabaseService && HasDialogService)
                {
                    if (await DisplayModelDialogOkCancel(AppResources.AdminPageDeleteAthleteDataDialogTitle, String.Format(AppResources.AdminPageDeleteAthleteDataDialogMessage, SelectedAthlete.Name)))
                    {
                        // Deletion uses the athlete's id; the name appears only in the
                        // confirmation message.
                        m_databaseService.DeleteAthlete(SelectedAthlete.Id);
                        LoadAthletes();
                    }
                }
            }
        }

        /// <summary>
        /// Command to navigate to the settings page
        /// </summary>
        public ICommand SettingsNavigateCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Navigate to the settings page
        /// </summary>
        public async Task SettingsNavigate()
        {
            await Navigate("SettingsPage");
        }

        /// <summary>
        /// Command to navigate to the hardware page
        /// </summary>
        public ICommand HardwareNavigateCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Navigate to the hardware page
        /// </summary>
        public async Task HardwareNavigate()
        {
            await Navigate("HardwarePage");
        }

        /// <summary>
        /// Command to navigate to the pairing page
        /// </summary>
        public ICommand PairNavigateCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Navigate to the pairing page
        /// </summary>
        public async Task PairNavigate()
        {
            await Navigate("PairPage");
        }

        /// <summary>
        /// Navigating to action
        /// </summary>
        /// <param name="parameters">Navigation parameteres</param>
        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            // Reloaded on every arrival so that changes made on other pages, such as pairing or
            // data deletion, are shown.
            LoadAthletes();

            RaisePropertyChanged("PairedName");
            RaisePropertyChanged("PairedVersion");
        }

        /// <summary>
        /// Command lock was changed 
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            base.OnCommandLockChanged();

            ((Command)DeleteAllAthleteDataCommand).ChangeCanExecute();

            ((Command)SelectedUserDataCommand).ChangeCanExecute();
            ((Command)SelectedUserDeleteCommand).ChangeCanExecute();

            ((Command)SettingsNavigateCommand).ChangeCanExecute();
            ((Command)HardwareNavigateCommand).ChangeCanExecute();
            ((Command)PairNavigateCommand).ChangeCanExecute();
        }

        private void LoadAthletes()
        {
            if (HasDatabaseService)
            {
                // Athletes are sorted by name using culture-sensitive comparison, so the order can
                // differ between locales.
                m_athletes = m_databaseService.ReadAthletes().Select(a => { return new Athlete(a); }).ToList();
                m_athletes.Sort(delegate(Athlete a, Athlete b) { return String.Compare(a.Name, b.Name); });

                m_testCount = m_databaseService.TestCount;
                m_jumpCount = m_databaseService.JumpCount;
            }
            else
            {
                m_athletes = new List<Athlete>();

                m_testCount = 0;
                m_jumpCount = 0;
            }

            // Cleared because the old selection may no longer exist in the new list; the setter
            // cannot take null.
            m_selectedAthlete = null;
            RaisePropertyChanged("AthleteList");
            RaisePropertyChanged("SelectedAthlete");

            ((Command)SelectedUserDataCommand).ChangeCanExecute();
            ((Command)SelectedUserDeleteCommand).ChangeCanExecute();

            // Counted from the loaded list, so it is 0 when there is no database service.
            m_userCount = m_athletes.Count();
            RaisePropertyChanged("UserCount");
            RaisePropertyChanged("TestCount");
            RaisePropertyChanged("JumpCount");
        }
    }
}
