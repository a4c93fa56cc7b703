using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Models;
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
    /// View Model for Data Page
    /// </summary>
    public class DataPageViewModel : BasePageViewModel
    {
        /// <summary>A navigation parameter name of the user id for which to display jump data (optionally used by admin only for other users)</summary>
        public const String PARAMETER_NAME_DATA_USER_ID = "DataUserId";

        private IEnumerable<FormattedTest>          m_tests = new List<FormattedTest>();
        private FormattedTest                       m_selectedTest = null;
        private IEnumerable<FormattedJumpData>      m_jumps = new List<FormattedJumpData>();
        private Int32                               m_userId = 0;
        private String                              m_userName = String.Empty;

        /// <summary>
        /// View model constructor
        /// </summary>
        /// <param name="navigationService">An Rpism Navigation Service</param>
        /// <param name="dialog_service">An instance of the Prism page dialog service</param>
        /// <param name="database_service">A database service interface</param>
        /// <param name="device_info_service">An instance of a device information service</param>
        /// <param name="bluetooth_service">An instance of a bluetooth service</param>
        /// <param name="session_service">An instance of a session service</param>
        public DataPageViewModel(
                    INavigationService      navigationService,
                    IPageDialogService      dialog_service,
                    IDatabaseService        database_service,
                    IDeviceInfoService      device_info_service,
                    IBluetoothService       bluetooth_service,
                    ISessionService         session_service)
        : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {

            // The lock is checked again inside the action because a second tap can arrive before
            // the button's enabled state refreshes. It is cleared only after DeleteTest completes,
            // so an exception there would leave the lock set.
            DeleteTestCommand = new Command(async () => {
                                    if (!CommandLock)
                                    {
                                        CommandLock = true;
                                        await DeleteTest();
                                        CommandLock = false;
                                    }},
                                    () => { return CanDeleteTest(); });
        }

        /// <summary>
        /// Enumeration of tests put in list of formatted tests
        /// </summary>
        public IEnumerable<FormattedTest> TestList
        {
            get { return m_tests; }
            private set
            {
                m_tests = value;
                RaisePropertyChanged("TestList");
            }
        }

        /// <summary>
        /// Enumeration of jumps put in list of formatted jumps
        /// </summary>
        public IEnumerable<FormattedJumpData> JumpList
        {
            get { return m_jumps; }
            private set
            {
                m_jumps = value;
                RaisePropertyChanged("JumpList");
            }
        }

        /// <summary>
        /// Indicates if there is a selected test
        /// </summary>
        public Boolean HasSelectedTest
        {
            get { return (SelectedTest != null); }
        }

        /// <summary>
        /// Indicates if the selected test has attributes
        /// </summary>
        public Boolean HasSelectedTestAttributes
        {
            // Attributes for leg and movement apply only to tests of type 1.
            get { return HasSelectedTest && (SelectedTest.Data.Type == JumpTypeList.JUMP_ONLY_ENUM_VALUE); }
        }

        /// <summary>
        /// Gets and sets the selected test (and thus list of jumps for the selected test)
        /// </summary>
        public FormattedTest SelectedTest
        {
            get
            {
                return m_selectedTest;
            }

            set
            {
                // Null is ignored, so the selection can only be cleared by LoadTests. Re-selecting
                // the same test skips the jump query.
                if ((value != null) && (m_selectedTest != value))
                {
                    m_selectedTest = value;

                    // The jump list is a deferred query, so the database is read each time the
                    // view enumerates it, using the selected test's weight and the current metric
                    // flags.
                    JumpList = m_databaseService.ReadJumpsForTest(m_selectedTest.Data.Id).Select(j => { return new FormattedJumpData(new JumpData(m_selectedTest.Data.Weight, j.FlightTime, j.ContactTime), HeightMetric, WeightMetric); });

                    // Every derived property is raised because the view binds to each one
                    // separately.
                    RaisePropertyChanged("SelectedTest");
                    RaisePropertyChanged("HasSelectedTest");
                    RaisePropertyChanged("HasSelectedTestHeight");
                    RaisePropertyChanged("SelectedTestHeight");
                    RaisePropertyChanged("SelectedTestWeight");
                    RaisePropertyChanged("HasSelectedTestAttributes");
                    RaisePropertyChanged("SelectedJumpAttributeLeg");
                    RaisePropertyChanged("SelectedJumpAttributeMovement");

                    ((Command)DeleteTestCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets the baseball leg value for the selected test
        /// </summary>
        public String SelectedJumpAttributeLeg
        {
            get
            {
                if (!HasSelectedTest)
                    return String.Empty;
                else
                    return SelectedTest.AttributeLeg;
            }
        }

            /// <summary>
        /// Gets the baseball movement value for the selected test
        /// </summary>
        public String SelectedJumpAttributeMovement
        {
            get
            {
                if (!HasSelectedTest)
                    return String.Empty;
                else
                    return SelectedTest.AttributeMovement;
            }
        }

        /// <summary>
        /// Indicates if selected test has a height value
        /// </summary>
        public Boolean HasSelectedTestHeight
        {
            get { return HasSelectedTest && m_selectedTest.HasHeight; }
        }

        /// <summary>
        /// Gets the formatted extended height value for the selected test
        /// </summary>
        public String SelectedTestHeight
        {
            get
            {
                String result = String.Empty;

                if (HasSelectedTest)
                    result = m_selectedTest.Height;

                return result;
            }
        }

        /// <summary>
        /// Gets the formatted extended weight value for the selected test
        /// </summary>
        public String SelectedTestWeight
        {
            get
            {
                String result = String.Empty;

                if (HasSelectedTest)
                    result = m_selectedTest.Weight;

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the name of the user for whom are the tests and jumps
        /// </summary>
        public String UserName
        {
            get
            {
                return m_userName;
            }

            set
            {
                if (String.Compare(m_userName, value, StringComparison.Ordinal) != 0)
                {
                    m_userName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Command to delete the selected test and its jumps
        /// </summary>
        public ICommand DeleteTestCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Check the command to delete the selected test (and its jumps)
        /// </summary>
        public Boolean CanDeleteTest()
        {
            return !CommandLock && HasSelectedTest;
        }

        /// <summary>
        /// Delete the selected test (and its jumps)
        /// </summary>
        public async Task DeleteTest()
        {
            if (HasSelectedTest)
            {
                if (HasDatabaseService && HasDialogService)
                {
                    // Deletion waits for the user's OK. Cancel leaves the test and the current
                    // selection unchanged.
                    if (await DisplayModelDialogOkCancel(AppResources.DataPageDeleteTestDialogTitle, String.Format(AppResources.DataPageDeleteTestDialogMessage, SelectedTest.Received)))
                    {
                        m_databaseService.DeleteTest(SelectedTest.Data.Id);
                        // Reloading clears the selection, which drops the deleted test's jumps
                        // from view.
                        LoadTests();
                    }
                }
            }
        }

        /// <summary>
        /// Navigating action
        /// </summary>
        /// <param name="parameters">Navigation parameteres</param>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            // Defaults to the signed-in user. Only an admin may view another athlete through the
            // navigation parameter.
            m_userId = SignedInUserDatabaseId;

            if (IsSignedInUserAdmin && parameters.ContainsKey(PARAMETER_NAME_DATA_USER_ID))
            {
                Object objId = parameters[PARAMETER_NAME_DATA_USER_ID];

                if (objId != null)
                    m_userId = (Int32) objId;
            }

            if (HasDatabaseService)
            {
                String name = String.Empty;
                Double weight = 0;

                // If the athlete cannot be read, UserName keeps its previous value.
                if (m_databaseService.ReadAthlete(m_userId, ref name, ref weight))
                    UserName = name;
            }

            LoadTests();
        }

        private void LoadTests()
        {
            // This reads without checking HasDatabaseService, unlike the name lookup above.
            var tests = m_databaseService.ReadTestsForAthlete(m_userId).Select(t => { return new FormattedTest(t, HeightMetric, WeightMetric); }).ToList();

            // Arguments are swapped to sort newest first; for example, tests received at 10:00 and
            // 09:00 list the 10:00 test first.
            tests.Sort(delegate(FormattedTest test1, FormattedTest test2) { return test2.Data.Received.CompareTo(test1.Data.Received); });
            TestList = tests;

            JumpList = new List<FormattedJumpData>();

            // The field is set directly because the SelectedTest setter rejects null.
            m_selectedTest = null;
            RaisePropertyChanged("SelectedTest");
            RaisePropertyChanged("HasSelectedTest");
            RaisePropertyChanged("HasSelectedTestHeight");
            RaisePropertyChanged("SelectedTestHeight");
            RaisePropertyChanged("SelectedTestWeight");
            RaisePropertyChanged("HasSelectedTestAttributes");
            RaisePropertyChanged("SelectedJumpAttributeLeg");
            RaisePropertyChanged("SelectedJumpAttributeMovement");

            ((Command)DeleteTestCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Command lock was changed 
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            // Locking or unlocking must refresh the delete button, since CanDeleteTest depends on
            // CommandLock.
            base.OnCommandLockChanged();

            ((Command)DeleteTestCommand).ChangeCanExecute();
        }
    }
}
