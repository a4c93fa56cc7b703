using System;
using System.Windows.Input;
using Bluetooth = JumpMatTablet.Bluetooth;
using Database = JumpMatTablet.Database;
using Device = Xamarin.Forms.Device;
using DependencyServices = JumpMatTablet.DependencyServices;
using Models = JumpMatTablet.Models;
using Navigation = Prism.Navigation;
using Session = JumpMatTablet.Session;
using Utilities = JumpMatTablet.Utilities;
using Uri = System.Uri;

namespace JumpMatTablet.ViewModels
{
    public class SettingsPageViewModel : BasePageViewModel
    {
        private Models.WeightMetricList m_weightMetrics;
        private Models.Settings m_settings;
        private Models.HeightMetricList m_heightMetrics;

        public SettingsPageViewModel(Navigation.INavigationService navigationService, Prism.Services.IPageDialogService dialog_service, Database.Services.IDatabaseService database_service, DependencyServices.IDeviceInfoService device_info_service, Bluetooth.Services.IBluetoothService bluetooth_service, Session.Services.ISessionService session_service)
            : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            m_weightMetrics = new Models.WeightMetricList();
            m_heightMetrics = new Models.HeightMetricList();

            // This view model builds its own Settings over the same database service instead of
            // using the base class instance.
            m_settings = new Models.Settings(database_service);

            this.OpenEVDERIAScoreboardsWebPageCommand = new Xamarin.Forms.Command(() =>
            {
                // The lock is taken and released synchronously around the call, so re-entry is
                // blocked only while the browser launch runs.
                if (!this.CommandLock)
                {
                    this.CommandLock = true;
                    this.OpenEVDERIAScoreboardsWebPage();
                    this.CommandLock = false;
                }
            }, () => !this.CommandLock);
        }

        /// <summary>
        /// Gets or sets the drop jump box height and tolerance.
        /// </summary>
        public double DropJumpHeight
        {
            get
            {
                double height = 0.0;
                if (this.HasSettings)
                    height = m_settings.DropJumpHeight;
                return height;
            }
            set
            {
                if (this.HasSettings)
                {
                    // Skipping near-equal values avoids a database write and repeated change
                    // events when a bound control echoes the same height.
                    if (!Utilities.DoubleExtension.AlmostEqualTo(this.DropJumpHeight, value))
                    {
                        m_settings.DropJumpHeight = value;

                        this.RaisePropertyChanged("DropJumpHeight");
                        // The unit-converted view depends on this value, so both are raised
                        // together.
                        this.RaisePropertyChanged("DropJumpHeightInUnits");
                    }
                }
            }
        }

        /// <summary>
        /// Converted DropJumpHeight to the currently set units.
        /// </summary>
        public double DropJumpHeightInUnits
        {
            get
            {
                // DropJumpHeight is stored in millimetres; the converted value is what the user
                // edits.
                return this.HeightMetric.ConvertFromMillimetres(this.DropJumpHeight);
            }
            set
            {
                // Gated on the session service, although the conversion itself does not use it.
                if (this.HasSessionService)
                {
                    this.DropJumpHeight = this.HeightMetric.ConvertToMillimetres(value);
                }
            }
        }

        /// <summary>
        /// Gets a list of all the currently supported height metric units.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Models.HeightMetric> HeightMetrics
        {
            get
            {
                return m_heightMetrics.Metrics;
            }
        }

        /// <summary>
        /// Command to open the manufacturer's web site.
        /// </summary>
        public ICommand OpenEVDERIAScoreboardsWebPageCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the currently selected height metric unit.
        /// </summary>
        public Models.HeightMetric SelectedHeightMetric
        {
            get
            {
                return m_heightMetrics.GetHeightMetricByValue(m_settings.SelectedHeightMetricValue);
            }
            set
            {
                // Reference comparison against a metric newly looked up from the list; value must
                // be non-null, or EnumValue throws.
                if (this.SelectedHeightMetric != value)
                {
                    m_settings.SelectedHeightMetricValue = value.EnumValue;
                    this.RaisePropertyChanged("SelectedHeightMetric");
                    this.RaisePropertyChanged("HeightUnits");
                    // Changing the unit changes every height shown in units, so the dependent
                    // properties are raised too.
                    this.RaisePropertyChanged("DropJumpHeightInUnits");
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected weight metric unit.
        /// </summary>
        public Models.WeightMetric SelectedWeightMetric
        {
            get
            {
                return m_weightMetrics.GetWeightMetricByValue(m_settings.SelectedWeightMetricValue);
            }
            set
            {
                if (this.SelectedWeightMetric != value)
                {
                    // Only the enum value is persisted; the metric object is looked up again on
                    // the next read.
                    m_settings.SelectedWeightMetricValue = value.EnumValue;
                    this.RaisePropertyChanged("SelectedWeightMetric");
                }
            }
        }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        public string Version
        {
            get
            {
                string version = string.Empty;
                if (this.HasDeviceInfoService)
                    version = m_deviceInfoService.Version;
                return version;
            }
        }

        /// <summary>
        /// Gets a list of all the currently supported weight metric units.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Models.WeightMetric> WeightMetrics
        {
            get
            {
                return m_weightMetrics.Metrics;
            }
        }
        
        /// <summary>
        /// Opens the manufacturer's web site.
        /// </summary>
        public void OpenEVDERIAScoreboardsWebPage()
        {
            // Launch the specified URL in the system browser.

            Uri uri = new Uri("http://www.fslscoreboards.example");
            // Runs on the command's thread and does not wait for the browser.
            Device.OpenUri(uri);
        }

        /// <summary>
        /// Triggered when the command lock has changed and we need to update commands.
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            base.OnCommandLockChanged();

            // Trigger a change of state of the buttons on the view page so they refresh
            // as disabled/enabled.

            Xamarin.Forms.Command openEvderiaScoreboardsWebPageCommand = (Xamarin.Forms.Command)this.OpenEVDERIAScoreboardsWebPageCommand;
            // Cast assumes the command was created as a Xamarin.Forms.Command in the constructor.
            openEvderiaScoreboardsWebPageCommand.ChangeCanExecute();
        }
    }
}
