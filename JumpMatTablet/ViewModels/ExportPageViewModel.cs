/*
 * Lets a user choose athletes, a date range, a jump type and leg and movement attributes, then
 * writes the matching tests and their jumps to a CSV file and hands it to the platform share
 * service. Changing the athlete selection runs SelectedAthletesChanged, which reloads each
 * selected athlete's tests and jumps from the database, resets the date range to cover them and
 * then calls ApplyFilters. Every filter setter also calls ApplyFilters, which rebuilds
 * m_filteredTests and refreshes the Export command. Export then turns m_filteredTests and
 * m_selectedJumps into CSV text through GenerateCSV. Admins can pick any athletes, while other
 * users are limited to their own record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using PCLStorage;
using JumpMatTablet.Resx;
using JumpMatTablet.Utilities;
using JumpMatTablet.Models;

namespace JumpMatTablet.ViewModels
{
    public class ExportPageViewModel : BasePageViewModel
    {
        #region private constants

        /// <summary>
        /// Folder created under the app's local storage root to hold the export file.
        /// </summary>
        private const string CSV_FOLDER = "csv-files";
        /// <summary>
        /// Every export writes to this single file name, so each export replaces the one before it.
        /// </summary>
        private const string CSV_EXPORT_FILE = "jumpmat-export.csv";
        private const string DATETIME_FORMAT = "dd-MM-yyyy-HH-mm-ss-fff";

        #endregion

        #region private member variables

        /// <summary>
        /// Athletes offered for selection; filled only for admins in OnNavigatingTo and empty for
        /// other users.
        /// </summary>
        private List<Athlete> m_athletes;

        private List<Athlete> m_selectedAthletes;
        /// <summary>
        /// Tests of each selected athlete, keyed by athlete id, as read in SelectedAthletesChanged.
        /// </summary>
        private Dictionary<int, IEnumerable<Database.Models.Test>> m_selectedTests;
        /// <summary>
        /// Subset of m_selectedTests that passes the current filters; it feeds the test count,
        /// CanExport and GenerateCSV.
        /// </summary>
        private List<Database.Models.Test> m_filteredTests;
        /// <summary>
        /// Jumps of all selected athletes' tests, unfiltered; GenerateCSV picks out the jumps of
        /// each exported test by TestId.
        /// </summary>
        private List<Database.Models.Jump> m_selectedJumps;

        private List<JumpType> m_jumpTypes;
        private JumpType m_selectedJumpType;

        /// <summary>
        /// Distinct test days, ascending, used for the date picker limits.
        /// </summary>
        private List<DateTime> m_dates;
        private DateTime m_fromDate;
        private DateTime m_toDate;

        private List<string> m_jumpAttributeLeg;
        private string m_selectedJumpAttributeLeg;

        private List<string> m_jumpAttributeMovement;
        private string m_selectedJumpAttributeMovement;

        private readonly DependencyServices.IShareService m_shareService;

        #endregion

        #region constructor

        /// <summary>
        /// Every picker starts on its first option, so the initial filters let every test of the
        /// selected athletes through.
        /// </summary>
        public ExportPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, Database.Services.IDatabaseService database_service, DependencyServices.IDeviceInfoService device_info_service, Bluetooth.Services.IBluetoothService bluetooth_service, Session.Services.ISessionService session_service, DependencyServices.IShareService share_service)
            : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            m_shareService = share_service;

            // container variables
            m_athletes = new List<Athlete>();

            m_selectedAthletes = new List<Athlete>();
            m_selectedTests = new Dictionary<int, IEnumerable<Database.Models.Test>>();
            m_filteredTests = new List<Database.Models.Test>();
            m_selectedJumps = new List<Database.Models.Jump>();

            m_selectedJumpType = null;

            m_dates = new List<DateTime>();
            m_fromDate = DateTime.Now;
            m_toDate = DateTime.Now;

            m_jumpTypes = new List<JumpType>();

            JumpTypeList jumpTypes = new JumpTypeList();

            // Leading "all jump types" entry; ApplyFilters treats its int.MaxValue enum value as a
            // match for any test type.
            m_jumpTypes.Add(new JumpType(AppResources.ExportPageAllJumpTypesLabel, int.MaxValue, 0u));

            foreach (JumpType type in jumpTypes.Types)
            {
                m_jumpTypes.Add(type);
            }

            m_selectedJumpType = m_jumpTypes.First();

            m_jumpAttributeLeg = new List<string>()
            {
                AppResources.ExportPageJumpAttributeAllPickerOption,
                AppResources.ExportPageJumpAttributeLegBothPickerOption,
                AppResources.ExportPageJumpAttributeLegSingleRightPickerOption,
                AppResources.ExportPageJumpAttributeLegSingleLeftPickerOption
            };

            m_selectedJumpAttributeLeg = m_jumpAttributeLeg[0];

            m_jumpAttributeMovement = new List<string>()
            {
                AppResources.ExportPageJumpAttributeAllMovementPickerOption,
                AppResources.ExportPageJumpAttributeCounterMovementPickerOption,
                AppResources.ExportPageJumpAttributeNonCounterMovementPickerOption
            };

            m_selectedJumpAttributeMovement = m_jumpAttributeMovement[0];

            // CommandLock is set before the awaited export and cleared afterwards, so a second tap
            // during the file write does nothing; the share sheet is only queued on the main
            // thread, so the lock can clear before it appears.
            ExportCommand = new Command(async (object obj) =>
            {
                if (!base.CommandLock)
                {
                    base.CommandLock = true;
                    await Export(obj);
                    base.CommandLock = false;
                }
            }, CanExport);

            // Same lock pattern as ExportCommand; the selection toggle itself is queued to the
            // main thread and may run after the lock has been released.
            UserSelectedCommand = new Command((object obj) =>
            {
                if (!base.CommandLock)
                {
                    base.CommandLock = true;
                    UserSelected(obj);
                    base.CommandLock = false;
                }
            }, CanUserSelected);

        }

        #endregion

        #region public properties

        /// <summary>
        /// Builds new wrappers on every read, so raising "Athletes" after a selection change
        /// redraws each row with its current selected flag.
        /// </summary>
        public IEnumerable<UIListAthlete> Athletes
        {
            get
            {

                // These colours stay empty strings if the resource is missing or is not a Color.
                string navyColour = string.Empty;
                string whiteColour = string.Empty;

                object value;

                value = Application.Current.Resources["JumpMatNavy"];
                if (value != null)
                {
                    if (value is Color)
                    {
                        navyColour = StringUtilities.GetHexString((Color)value);
                    }
                }

                value = Application.Current.Resources["JumpMatWhite"];
                if (value != null)
                {
                    if (value is Color)
                    {
                        whiteColour = StringUtilities.GetHexString((Color)value);
                    }
                }

                // The four colour strings go to UIListAthlete in the order navy, white, white,
                // navy, together with whether the athlete is selected.
                return m_athletes.Select(a => new UIListAthlete(a, m_selectedAthletes.Contains(a), navyColour, whiteColour, whiteColour, navyColour));
            }
        }

        /// <summary>
        /// Bindable mirror of CanExport; ApplyFilters raises it whenever the filtered test count
        /// may have changed.
        /// </summary>
        public bool CanExecuteExport
        {
            get
            {
                return CanExport(null);
            }
        }

        public IEnumerable<DateTime> Dates
        {
            get
            {
                return m_dates;
            }
        }

        /// <summary>
        /// Half the width left after frame and container spacing, in device-independent units, and
        /// 0 without a device info service; for example 1536 px at scale 2 gives 768, minus 2×10
        /// frame, 2×8 container and 8 more gives 724, halved to 362.
        /// </summary>
        public int FilterColumnSpacerWidth
        {
            get
            {
                int width = 0;

                if (base.HasDeviceInfoService == true)
                {
                    width = (int)(m_deviceInfoService.ScreenWidth / m_deviceInfoService.ScreenPixelScale);
                    width -= (2 * base.FrameHorizontalSpacing);
                    width -= (2 * base.ContainerHorizontalSpacing);
                    width -= base.ContainerHorizontalSpacing;
                    width /= 2;
                }

                return width;
            }
        }

        public DateTime FromDate
        {
            get
            {
                return m_fromDate;
            }

            set
            {

                // A zero-tick value (default DateTime) and an unchanged value are both ignored, so
                // a picker echoing the same date does not refilter.
                if ((value.Ticks != 0) && (DateTime.Compare(m_fromDate, value) != 0))
                {

                    m_fromDate = value;



                    // Comparison is by whole days because FromDateTime starts at midnight and
                    // ToDateTime ends at 23:59:59; a from day after the to day pulls ToDate
                    // forward, e.g. from 10 Mar and to 5 Mar sets ToDate to 10 Mar through its own
                    // setter, which also filters.
                    if (DateTime.Compare(FromDateTime, ToDateTime) > 0)
                    {
                        ToDate = m_fromDate;
                        base.RaisePropertyChanged("ToDate");
                    }

                    ApplyFilters();
                }
            }
        }

        public bool HasSelectedAthletes
        {
            get
            {
                return m_selectedAthletes.Any();
            }
        }

        public bool IsAdmin
        {
            get
            {
                return IsSignedInUserAdmin;
            }
        }

        /// <summary>
        /// The movement picker applies only to tests of the jump-only type; ApplyFilters also reads
        /// this to decide whether the movement filter is active.
        /// </summary>
        public bool IsMovementVisible
        {
            get
            {
                return (m_selectedJumpType != null) && (m_selectedJumpType.EnumValue == Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE);
            }
        }

        /// <summary>
        /// Same condition as IsMovementVisible; it gates both the leg picker and the leg filter in
        /// ApplyFilters.
        /// </summary>
        public bool IsTypeVisible
        {
            get
            {
                return (m_selectedJumpType != null) && (m_selectedJumpType.EnumValue == Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE);
            }
        }

        public IEnumerable<JumpType> JumpTypeList
        {
            get
            {
                return m_jumpTypes;
            }
        }

        /// <summary>
        /// Latest test day when tests are loaded, otherwise the end of the current to day.
        /// </summary>
        public DateTime MaximumDate
        {
            get
            {
                DateTime maximumDate = ToDateTime;

                if (m_dates.Any())
                {
                    maximumDate = m_dates.Last();
                }

                return maximumDate;
            }
        }

        /// <summary>
        /// Earliest test day when tests are loaded, otherwise the start of the current from day.
        /// </summary>
        public DateTime MinimumDate
        {
            get
            {
                DateTime minimumDate = FromDateTime;

                if (m_dates.Any())
                {
                    minimumDate = m_dates.First();
                }

                return minimumDate;
            }
        }

        public IEnumerable<Athlete> SelectedAthletes
        {
            get
            {
                return m_selectedAthletes;
            }
        }

        public JumpType SelectedJumpType
        {
            get
            {
                return m_selectedJumpType;
            }

            set
            {

                // Passing null always goes through, leaving no jump type; ApplyFilters then lets
                // every type pass.
                if ((value == null) || (SelectedJumpType != value))
                {

                    m_selectedJumpType = value;

                    // Visibility is raised before filtering because ApplyFilters reads
                    // IsTypeVisible and IsMovementVisible to decide whether the leg and movement
                    // choices count.
                    base.RaisePropertyChanged("IsTypeVisible");
                    base.RaisePropertyChanged("IsMovementVisible");

                    ApplyFilters();
                }
            }
        }

        public string SelectedVerticalJumpMovement
        {
            get
            {
                return m_selectedJumpAttributeMovement;
            }

            set
            {

                // Null or empty values from the picker are ignored; the stored choice is kept even
                // while the picker is hidden, but ApplyFilters ignores it then.
                if ((string.IsNullOrEmpty(value) == false) && (string.Compare(m_selectedJumpAttributeMovement, value, StringComparison.Ordinal) != 0))
                {

                    m_selectedJumpAttributeMovement = value;

                    ApplyFilters();
                }
            }
        }

        public string SelectedVerticalJumpType
        {
            get
            {
                return m_selectedJumpAttributeLeg;
            }

            set
            {

                if ((string.IsNullOrEmpty(value) == false) && (string.Compare(m_selectedJumpAttributeLeg, value, StringComparison.Ordinal) != 0))
                {

                    m_selectedJumpAttributeLeg = value;

                    ApplyFilters();
                }
            }
        }

        public string TestSummary
        {
            get
            {
                return string.Format(AppResources.ExportPageTestCountSummaryLabel, m_filteredTests.Count());
            }
        }

        public DateTime ToDate
        {
            get
            {
                return m_toDate;
            }

            set
            {

                // Mirror of the FromDate setter: a to day earlier than the from day moves FromDate
                // back to it.
                if ((value.Ticks != 0) && (DateTime.Compare(m_toDate, value) != 0))
                {

                    m_toDate = value;



                    if (DateTime.Compare(FromDateTime, ToDateTime) > 0)
                    {
                        FromDate = m_toDate;
                        base.RaisePropertyChanged("FromDate");
                    }

                    ApplyFilters();
                }
            }

        }

        /// <summary>
        /// One selected athlete is shown by name; zero or several are shown as a count.
        /// </summary>
        public string UserSummary
        {
            get
            {

                string userSummary = string.Empty;

                int count = SelectedAthletes.Count();

                if (count == 1)
                {
                    userSummary = string.Format(AppResources.ExportPageUserSummaryLabel, SelectedAthletes.First().Name);
                }
                else
                {
                    userSummary = string.Format(AppResources.ExportPageUserCountSummaryLabel, count);
                }

                return userSummary;
            }
        }

        public IEnumerable<string> VerticalJumpMovements
        {
            get
            {
                return m_jumpAttributeMovement;
            }
        }

        public IEnumerable<string> VerticalJumpTypes
        {
            get
            {
                return m_jumpAttributeLeg;
            }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Start of the from day at 00:00:00, used as the inclusive lower bound of the date filter.
        /// </summary>
        private DateTime FromDateTime
        {
            get
            {
                return new DateTime(m_fromDate.Year, m_fromDate.Month, m_fromDate.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// Builds the CSV text: a header row with the current weight and height units, then one row
        /// per jump of each filtered test.
        /// </summary>
        private string GenerateCSV
        {
            get
            {

                StringBuilder sb = new StringBuilder();

                // The header lists 16 columns; the first eight repeat test data on every jump row
                // and the last eight are per-jump values.
                sb.AppendLine(string.Format("\"Test Id\",\"Test Date and Time\",\"User Id\",\"User Name\",\"Weight {0}\",\"Jump Type\",\"Leg Type\",\"Movement Type\",\"Jump Number\",\"Flight Time {1}\",\"Contact Time {2}\",\"Height Jumped {3}\",\"Reactive Strength Index\",\"Take Off Velocity {4}{5}\",\"Power {6}\",\"Energy {7}\"", this.WeightMetric.Symbol, AppResources.UnitsMilliseconds, AppResources.UnitsMilliseconds, this.HeightMetric.Symbol, this.HeightMetric.Symbol, AppResources.UnitsPerSecondSuffix, AppResources.UnitsWatts, AppResources.UnitsJoules));

                foreach (var test in m_filteredTests)
                {

                    Models.FormattedTest formattedTest = new Models.FormattedTest(test, this.HeightMetric, this.WeightMetric);

                    // Tests whose athlete is no longer selected are skipped, as are tests without
                    // jumps, since rows are written only per jump.
                    Athlete athlete = m_selectedAthletes.FirstOrDefault(a => a.Id == test.AthleteId);

                    if (athlete != null)
                    {

                        // Only the athlete name is quoted, with inner double quotes doubled as in
                        // standard CSV escaping; the other test fields go in unquoted.
                        string formattedTestData = string.Format("{0},{1},{2},\"{3}\",{4},{5},{6},{7}",
                                                                 test.Id,
                                                                 formattedTest.Received,
                                                                 test.AthleteId,
                                                                 athlete.Name.Replace("\"", "\"\""),
                                                                 formattedTest.WeightWithoutUnits,
                                                                 formattedTest.Type,
                                                                 (test.Type == Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE) ? formattedTest.AttributeLeg : string.Empty,
                                                                 (test.Type == Models.JumpTypeList.JUMP_ONLY_ENUM_VALUE) ? formattedTest.AttributeMovement : string.Empty);

                        // Jump rows come in m_selectedJumps order, filtered to this test.
                        IEnumerable<Database.Models.Jump> jumps = m_selectedJumps.Where(j => j.TestId == test.Id);

                        foreach (Database.Models.Jump jump in jumps)
                        {

                            // Jump metrics are derived with the test's recorded weight and
                            // formatted in the user's height and weight units.
                            Models.FormattedJumpData formattedJumpData = new Models.FormattedJumpData(new Models.JumpData(jump, test.Weight), this.HeightMetric, this.WeightMetric);

                            sb.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                                        formattedTestData,
                                                        jump.TestIndex,
                                                        formattedJumpData.FlightTime,
                                                        formattedJumpData.ContactTime,
                                                        formattedJumpData.HeightJumped,
                                                        formattedJumpData.ReactiveStrengthIndex,
                                                        formattedJumpData.TakeOffVelocity,
                                                        formattedJumpData.Power,
                                                        formattedJumpData.Energy));
                        }
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// End of the to day at 23:59:59, the inclusive upper bound of the date filter.
        /// </summary>
        private DateTime ToDateTime
        {
            get
            {
                return new DateTime(m_toDate.Year, m_toDate.Month, m_toDate.Day, 23, 59, 59);
            }
        }

        #endregion

        #region public commands

        public ICommand ExportCommand { get; protected set; }

        /// <summary>
        /// Export is possible only when no command is running and at least one test passes the
        /// filters.
        /// </summary>
        public bool CanExport(object button_area)
        {
            return (!base.CommandLock && (m_filteredTests.Count() > 0));
        }
        /// <summary>
        /// The argument must be a Rectangle, which is passed to the share service as its anchor;
        /// any other value makes the export do nothing.
        /// </summary>
        public async Task Export(object area)
        {

            // Each setup step that fails shows its own error dialog and stops the export before
            // anything is written.
            IFolder folder, rootFolder = FileSystem.Current.LocalStorage;

            if (area is Rectangle rectangle)
            {

                if (m_shareService == null)
                {

                    await base.DisplayModelDialogOk(AppResources.ExportPageShareErrorDialogTitle, AppResources.ExportPageShareErrorDialogBody);

                }
                else if (rootFolder == null)
                {

                    await base.DisplayModelDialogOk(AppResources.ExportPageRootFolderErrorDialogTitle, AppResources.ExportPageRootFolderErrorDialogBody);

                }
                else if ((folder = (await rootFolder.CreateFolderAsync(CSV_FOLDER, CreationCollisionOption.OpenIfExists))) == null)
                {

                    await base.DisplayModelDialogOk(AppResources.ExportPageCSVFolderErrorDialogTitle, AppResources.ExportPageCSVFolderErrorDialogBody);

                }
                else
                {

                    // ReplaceExisting overwrites the earlier export file of the same name.
                    IFile file = await folder.CreateFileAsync(CSV_EXPORT_FILE, CreationCollisionOption.ReplaceExisting);

                    if (file == null)
                    {

                        await base.DisplayModelDialogOk(AppResources.ExportPageCSVFileErrorDialogTitle, AppResources.ExportPageCSVFileErrorDialogBody);

                    }
                    else
                    {

                        // CSV text is generated only now, from the filters in force when the
                        // command ran.
                        await file.WriteAllTextAsync(this.GenerateCSV);

                        // The share UI runs on the main thread; its message carries the current
                        // time in the app's general date format.
                        Device.BeginInvokeOnMainThread(async () => { await m_shareService.Show(AppResources.ExportPageShareTitle, string.Format(AppResources.ExportPageShareMessage, DateTime.Now.ToString(AppResources.GeneralDateTimeFormat)), file.Path, rectangle); });
                    }
                }
            }
        }

        public ICommand UserSelectedCommand { get; protected set; }

        /// <summary>
        /// Only admins can change the selection; other users stay limited to their own record.
        /// </summary>
        public bool CanUserSelected(object obj)
        {
            return (!base.CommandLock && IsSignedInUserAdmin);
        }

        /// <summary>
        /// Toggles the tapped athlete in or out of the selection; non-admin callers and arguments
        /// that are not UIListAthlete are ignored.
        /// </summary>
        public void UserSelected(object obj)
        {

            if (IsSignedInUserAdmin)
            {

                UIListAthlete uiAthlete = (obj as UIListAthlete);

                if (uiAthlete != null)
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // Membership is checked on the wrapped Athlete, so a second tap on the
                        // same row removes it.
                        if (m_selectedAthletes.Contains(uiAthlete.Data))
                        {
                            m_selectedAthletes.Remove(uiAthlete.Data);
                        }
                        else
                        {
                            m_selectedAthletes.Add(uiAthlete.Data);
                        }

                        base.RaisePropertyChanged("Athletes");

                        // Reloads tests and jumps for the new selection, resets the date range and
                        // refilters.
                        this.SelectedAthletesChanged();

                    });
                }
            }
        }

        #endregion

        #region override base view model methods

        /// <summary>
        /// Each visit starts with no selection; admins get every athlete in the database to choose
        /// from, while a non-admin gets an empty list and only their own record preselected.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {

            m_athletes.Clear();
            m_selectedAthletes.Clear();

            if (IsSignedInUserAdmin)
            {
                if (HasDatabaseService)
                {
                    IEnumerable<Database.Models.Athlete> databaseAthletes = m_databaseService.ReadAthletes();
                    m_athletes = databaseAthletes.Select(a => new Athlete(a)).ToList();
                }
            }
            else
            {
                if (HasDatabaseService)
                {
                    string signedInUserName = string.Empty;
                    double signedInUserWeight = 0;

                    // Name and weight come back through ref parameters and stay empty and 0 if the
                    // database sets nothing.
                    m_databaseService.ReadAthlete(SignedInUserDatabaseId, ref signedInUserName, ref signedInUserWeight);

                    m_selectedAthletes.Add(new Athlete(SignedInUserDatabaseId, signedInUserName, signedInUserWeight));
                }
            }

            base.RaisePropertyChanged("Athletes");

            // Loads tests for the initial selection, so a non-admin sees their own tests at once.
            this.SelectedAthletesChanged();
        }

        protected override void OnCommandLockChanged()
        {
            base.OnCommandLockChanged();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Rebuilds m_filteredTests from m_selectedTests using the date range, jump type and, for
        /// jump-only tests, leg and movement attributes, then refreshes the export state.
        /// </summary>
        private void ApplyFilters()
        {

            m_filteredTests.Clear();

            bool attributeJumpTypeFilter = false;
            int attributesJumpType = 0;

            // Leg choice: "both" is coded as 0, meaning neither the right-only nor the left-only
            // bit may be set; right or left requires that leg's bit.
            if ((IsTypeVisible == true) && (string.Compare(m_selectedJumpAttributeLeg, AppResources.ExportPageJumpAttributeAllPickerOption, StringComparison.Ordinal) != 0))
            {

                attributeJumpTypeFilter = true;

                if (string.Compare(m_selectedJumpAttributeLeg, AppResources.TestPageJumpAttributeLegBothPickerOption, StringComparison.Ordinal) == 0)
                {
                    attributesJumpType = 0;
                }
                else if (string.Compare(m_selectedJumpAttributeLeg, AppResources.TestPageJumpAttributeLegSingleRightPickerOption, StringComparison.Ordinal) == 0)
                {
                    attributesJumpType = Models.JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY;
                }
                else if (string.Compare(m_selectedJumpAttributeLeg, AppResources.TestPageJumpAttributeLegSingleLeftPickerOption, StringComparison.Ordinal) == 0)
                {
                    attributesJumpType = Models.JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY;
                }
            }

            bool attributeMovementFilter = false;
            int attributesMovement = 0;

            // Movement choice: counter movement is coded as 0, meaning the non-counter bit must be
            // clear; non-counter requires that bit.
            if ((IsMovementVisible == true) && (string.Compare(m_selectedJumpAttributeMovement, AppResources.ExportPageJumpAttributeAllMovementPickerOption, StringComparison.Ordinal) != 0))
            {

                attributeMovementFilter = true;

                if (string.Compare(m_selectedJumpAttributeMovement, AppResources.TestPageJumpAttributeCounterMovementPickerOption, StringComparison.Ordinal) == 0)
                {
                    attributesMovement = 0;
                }
                else if (string.Compare(m_selectedJumpAttributeMovement, AppResources.TestPageJumpAttributeNonCounterMovementPickerOption, StringComparison.Ordinal) == 0)
                {
                    attributesMovement = Models.JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT;
                }
            }

            // AddRange evaluates the Where at once, so the lambda sees the filter values computed
            // above.
            foreach (IEnumerable<Database.Models.Test> tests in this.m_selectedTests.Values)
            {
                m_filteredTests.AddRange(tests.Where((Database.Models.Test t) => 
                    {

                        // TIME
                        if ((DateTime.Compare(t.Received, FromDateTime) >= 0) && (DateTime.Compare(t.Received, ToDateTime) <= 0))
                        {

                            // JUMP TYPE
                            if ((m_selectedJumpType == null) || ((m_selectedJumpType.EnumValue == int.MaxValue) || (t.Type == m_selectedJumpType.EnumValue)))
                            {

                                // LEG FILTER
                                if ((attributeJumpTypeFilter == false) || ((attributesJumpType == 0) && ((t.Attributes & (Models.JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY | Models.JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY)) == 0)) || ((attributesJumpType > 0) && ((t.Attributes & attributesJumpType) == attributesJumpType)))
                                {

                                    // MOVEMENT FILTER
                                    if ((attributeMovementFilter == false) || ((attributesMovement == 0) && ((t.Attributes & Models.JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT) == 0)) || ((attributesMovement > 0) && ((t.Attributes & attributesMovement) == attributesMovement)))
                                    {
                                        return ((attributeMovementFilter == false) || ((t.Attributes & attributesMovement) == attributesMovement));
                                    }
                                }
                            }
                        }

                        return false;
                    }));
            }

            ((Command)ExportCommand).ChangeCanExecute();

            // CanExecuteExport and TestSummary both depend on the new filtered count.
            base.RaisePropertyChanged("CanExecuteExport");
            base.RaisePropertyChanged("TestSummary");
        }

        /// <summary>
        /// Fields are written directly, not through the FromDate and ToDate setters, so no
        /// filtering runs until the single ApplyFilters call at the end.
        /// </summary>
        private void SelectedAthletesChanged()
        {

            m_selectedTests.Clear();
            m_selectedJumps.Clear();

            if (HasDatabaseService)
            {

                foreach (Athlete athlete in m_selectedAthletes)
                {

                    IEnumerable<Database.Models.Test> tests = m_databaseService.ReadTestsForAthlete(athlete.Id);

                    // Keyed by athlete id, so each selected athlete contributes one entry.
                    m_selectedTests.Add(athlete.Id, tests);

                    m_selectedJumps.AddRange(m_databaseService.ReadJumpsForTests(tests.Select(t => t.Id)));
                }
            }

            List<DateTime> testDates = new List<DateTime>();

            foreach (IEnumerable<Database.Models.Test> tests in m_selectedTests.Values)
            {
                // Times are cut to whole days so several tests on one day give a single date.
                testDates.AddRange(tests.Select(t => new DateTime(t.Received.Year, t.Received.Month, t.Received.Day)));
            }

            m_dates = testDates.Distinct().OrderBy(d => d).ToList();

            // With tests loaded, the range spans the first to last test day so every test passes
            // the date filter; with none, both ends fall back to today.
            if (testDates.Any())
            {
                m_fromDate = m_dates.First();
                m_toDate = m_dates.Last();
            }
            else
            {
                m_fromDate = DateTime.Now;
                m_toDate = DateTime.Now;
            }

            // Pickers and labels are refreshed before filtering so the date limits and summaries
            // match the new selection.
            base.RaisePropertyChanged("Dates");
            base.RaisePropertyChanged("MinimumDate");
            base.RaisePropertyChanged("MaximumDate");
            base.RaisePropertyChanged("FromDate");
            base.RaisePropertyChanged("ToDate");
            base.RaisePropertyChanged("SelectedAthletes");
            base.RaisePropertyChanged("HasSelectedAthletes");
            base.RaisePropertyChanged("UserSummary");

            this.ApplyFilters();
        }

        #endregion
    }
}
