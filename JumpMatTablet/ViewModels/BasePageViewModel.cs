using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DependencyServices = JumpMatTablet.DependencyServices;
using Bluetooth = JumpMatTablet.Bluetooth;
using Database  = JumpMatTablet.Database;
using Models    = JumpMatTablet.Models;
using Navigation = Prism.Navigation;
using Session   = JumpMatTablet.Session;
using Mvvm      = Prism.Mvvm;
using Resx = JumpMatTablet.Resx;
using Utilities = JumpMatTablet.Utilities;

namespace JumpMatTablet.ViewModels
{
    public class BasePageViewModel : Mvvm.BindableBase, Navigation.INavigationAware, Navigation.INavigatedAware, Navigation.INavigatingAware
    {
        /// <summary>
        /// Magic numbers.
        /// </summary>

        private const double FIXED_FRAME_PADDING_SCALE = 0.05;     // 5% of screen width.
        /// <summary>
        /// Used as a fraction of the screen height as well, for vertical spacing.
        /// </summary>
        private const double FIXED_CONTAINER_SPACING_SCALE = 0.02; // 2% of screen width.
        private const double FIXED_HORIZONTAL_SPACER_WIDTH = 7.0;
        private const double FIXED_VERTICAL_SPACER_HEIGHT = 7.0;
        protected const int INVALID_PICKER_INDEX = -1;
        protected const string CONTACT_EVDERIA_SCOREBOARDS_URL = "http://www.fslscoreboards.example/contact/";
        protected const string PARAMETER_NAME_JUMP_TYPE = "JumpType";

        protected enum BUTTON_STATE
        {
            ENABLED = 0,
            DISABLED = 1,
            ACTIVATED = 2
        }

        protected enum RESOURCE_ACTION
        {
            CREATE = 0,
            READ = 1,
            UPDATE = 2,
            DELETE = 3
        }

        /// <summary>
        /// References to app services.
        /// </summary>

        protected readonly Database.Services.IDatabaseService m_databaseService;
        protected readonly DependencyServices.IDeviceInfoService m_deviceInfoService;
        protected readonly Bluetooth.Services.IBluetoothService m_bluetoothService;

        private readonly Navigation.INavigationService m_navigationService; // Naming style is slightly different as this one is being derived from INavigationAware
        private readonly Prism.Services.IPageDialogService m_dialogService;
        private readonly Session.Services.ISessionService m_sessionService;

        /// <summary>
        /// Local Member Variables.
        /// </summary>

        private bool m_commandLock;
        /// <summary>
        /// Created in the constructor and never null afterwards, so HasSettings is true in
        /// practice.
        /// </summary>
        private Models.Settings m_settings;

        /// <summary>
        /// Initialises a new instance of the BasePageViewModel class.
        /// </summary>
        /// <param name="navigationService">Navigation service for which to return to navigate to pages\screens with.</param>
        /// <param name="dialog_service">Dialog service for which to return to access dialogs UI for the specific platform.</param>
        /// <param name="database_service">Database service for access to the applications internal data.</param>
        /// <param name="device_info_service">Device info service for access to the device's information and specific platform variables and measurements.</param>
        /// <param name="bluetooth_service">Bluetooth service for Bluetooth related activity.</param>
        /// <param name="session_service">Session service for access to the user signed in.</param>
        public BasePageViewModel(Navigation.INavigationService navigationService, Prism.Services.IPageDialogService dialog_service, Database.Services.IDatabaseService database_service, DependencyServices.IDeviceInfoService device_info_service, Bluetooth.Services.IBluetoothService bluetooth_service, Session.Services.ISessionService session_service)
        {
            m_navigationService = navigationService;
            m_dialogService = dialog_service;
            m_databaseService = database_service;
            m_deviceInfoService = device_info_service;
            m_bluetoothService = bluetooth_service;
            m_sessionService = session_service;
            // The settings object depends on the database service, so it is created after that
            // field has been set.
            m_settings = new Models.Settings(m_databaseService);
            m_commandLock = false;

            // Setting CommandLock before the await and clearing it after means a second tap during
            // navigation is ignored, and every lock-bound button is disabled meanwhile.
            this.BackNavigateCommand = new Xamarin.Forms.Command(async () =>
            {
                if (!this.CommandLock)
                {
                    this.CommandLock = true;
                    await this.BackNavigate();
                    this.CommandLock = false;
                }
            }, this.CanBack);

            // Holds the shared lock across the whole sign-out, including the navigation that
            // clears the stack.
            this.SignOutCommand = new Xamarin.Forms.Command(async () =>
            {
                if (!this.CommandLock)
                {
                    this.CommandLock = true;
                    await this.SignOut();
                    this.CommandLock = false;
                }
            }, () => !this.CommandLock);
        }

        /// <summary>
        /// Gets the content padding around the frame inside a page's display area.
        /// </summary>
        public virtual Xamarin.Forms.Thickness FramePadding
        {
            get
            {
                Xamarin.Forms.Thickness padding = new Xamarin.Forms.Thickness(0.0);

                if (this.HasDeviceInfoService)
                {
                    padding.Left = this.FrameHorizontalSpacing;
                    padding.Top = this.FrameVerticalSpacing;
                    padding.Right = this.FrameHorizontalSpacing;
                    padding.Bottom = this.FrameVerticalSpacing;
                }

                return padding;
            }
        }

        /// <summary>
        /// Gets the content padding around the frame inside a page's display area. Not adding any upper margin.
        /// </summary>
        public virtual Xamarin.Forms.Thickness FramePaddingNoTop
        {
            get
            {
                Xamarin.Forms.Thickness padding = new Xamarin.Forms.Thickness(0.0);

                if (this.HasDeviceInfoService)
                {
                    padding.Left = this.FrameHorizontalSpacing;
                    padding.Top = 0.0;
                    padding.Right = this.FrameHorizontalSpacing;
                    padding.Bottom = this.FrameVerticalSpacing;
                }

                return padding;
            }
        }

        /// <summary>
        /// Gets the horizontal spacing around the area inside a frame.
        /// </summary>
        public int FrameHorizontalSpacing
        {
            get
            {
                int spacing = 0;
                if (this.HasDeviceInfoService)
                {
                    // Scaled screen width is divided by the pixel scale to get layout units; for
                    // example 1600 px × 0.05 / 2.0 = 40. The result is truncated to an int.
                    spacing = (int)((m_deviceInfoService.ScreenWidth * this.FramePaddingScale) / m_deviceInfoService.ScreenPixelScale);
                }
                return spacing;
            }
        }

        /// <summary>
        /// Gets the vertical spacing around the area inside a frame.
        /// </summary>
        public int FrameVerticalSpacing
        {
            get
            {
                int spacing = 0;
                if (this.HasDeviceInfoService)
                {
                    // The height-based spacing uses the same width scale, so 1200 px × 0.05 / 2.0
                    // = 30.
                    spacing = (int)((m_deviceInfoService.ScreenHeight * this.FramePaddingScale) / m_deviceInfoService.ScreenPixelScale);
                }
                return spacing;
            }
        }

        /// <summary>
        /// Gets the content padding around the container inside the frame \ base.
        /// </summary>
        public Xamarin.Forms.Thickness ContainerPadding
        {
            get
            {
                Xamarin.Forms.Thickness padding = new Xamarin.Forms.Thickness(0.0);

                if (this.HasDeviceInfoService)
                {
                    padding.Left = this.ContainerHorizontalSpacing;
                    padding.Top = this.ContainerVerticalSpacing;
                    padding.Right = this.ContainerHorizontalSpacing;
                    padding.Bottom = this.ContainerVerticalSpacing;
                }

                return padding;
            }
        }

        /// <summary>
        /// Gets the horizontal spacing around the area inside a container.
        /// </summary>
        public int ContainerHorizontalSpacing
        {
            get
            {
                int spacing = 0;
                if (this.HasDeviceInfoService)
                {
                    // For example 1600 px × 0.02 / 2.0 = 16 units, truncated.
                    spacing = (int)((m_deviceInfoService.ScreenWidth * this.ContainerSpacingScale) / m_deviceInfoService.ScreenPixelScale);
                }
                return spacing;
            }
        }

        /// <summary>
        /// Gets the vertical spacing around the area inside a container.
        /// </summary>
        public int ContainerVerticalSpacing
        {
            get
            {
                int spacing = 0;
                if (this.HasDeviceInfoService)
                {
                    spacing = (int)((m_deviceInfoService.ScreenHeight * this.ContainerSpacingScale) / m_deviceInfoService.ScreenPixelScale);
                }
                return spacing;
            }
        }

        /// <summary>
        /// Gets or sets whether commands can be executed or whether such commands are locked.
        /// </summary>
        protected bool CommandLock
        {
            get
            {
                return m_commandLock;
            }
            set
            {
                // Only a real change notifies, so commands re-query their CanExecute just once per
                // lock transition.
                if (m_commandLock != value)
                {
                    m_commandLock = value;
                    // Derived classes extend this to refresh their own commands' enabled state.
                    this.OnCommandLockChanged();
                }
            }
        }

        /// <summary>
        /// Gets whether or not the view model has the Bluetooth Service.
        /// </summary>
        protected bool HasBluetoothService
        {
            get
            {
                return m_bluetoothService != null;
            }
        }

        /// <summary>
        /// Gets whether or not the view model has the database service.
        /// </summary>
        protected bool HasDatabaseService
        {
            get
            {
                return m_databaseService != null;
            }
        }

        /// <summary>
        /// Gets whether or not the view model has the device info service.
        /// </summary>
        protected bool HasDeviceInfoService
        {
            get
            {
                return m_deviceInfoService != null;
            }
        }

        /// <summary>
        /// Gets whether or not the view model has the dialog service.
        /// </summary>
        protected bool HasDialogService
        {
            get
            {
                return m_dialogService != null;
            }
        }

        /// <summary>
        /// Gets whether or not the view model has the navigation service.
        /// </summary>
        protected bool HasNavigationService
        {
            get
            {
                return m_navigationService != null;
            }
        }

        /// <summary>
        /// Gets whether or not the view model has the session service.
        /// </summary>
        protected bool HasSessionService
        {
            get
            {
                return m_sessionService != null;
            }
        }

        /// <summary>
        /// Gets whether or not we have settings.
        /// </summary>
        protected bool HasSettings
        {
            get
            {
                return m_settings != null;
            }
        }

        /// <summary>
        /// Gets the scale to be applied to the width to get the padding around the content inside a frame.
        /// </summary>
        protected virtual double FramePaddingScale
        {
            get
            {
                return BasePageViewModel.FIXED_FRAME_PADDING_SCALE;
            }
        }

        /// <summary>
        /// Gets the scale to be applied to the width to get the spacing around the content inside the container.
        /// </summary>
        protected virtual double ContainerSpacingScale
        {
            get
            {
                return BasePageViewModel.FIXED_CONTAINER_SPACING_SCALE;
            }
        }

        /// <summary>
        /// Gets the settings
        /// </summary>
        protected Models.Settings Settings
        {
            get
            {
                return m_settings;
            }
        }

        /// <summary>
        /// Triggered when navigating to a new page (pre-transition).
        /// </summary>
        /// <param name="parameters">Navigation parameters.</param>
        public virtual void OnNavigatingTo(Navigation.NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Triggered when navigating away from the page.
        /// </summary>
        /// <param name="parameters">Navigation parameters.</param>
        public virtual void OnNavigatedFrom(Navigation.NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Triggered when navigated to the page in question (post-transition).
        /// </summary>
        /// <param name="parameters">Navigation parameters.</param>
        public virtual void OnNavigatedTo(Navigation.NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Displays a dialog with an ok button.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="message">Dialog message.</param>
        /// <returns>Whether or not the dialog was displayed.</returns>
        protected async Task<bool> DisplayModelDialogOk(string title, string message)
        {
            bool result = false;

            if (this.HasDialogService)
            {
                // When there is no dialog service this returns false and nothing is shown.
                await m_dialogService.DisplayAlertAsync(title, message, Resx.AppResources.GeneralDialogOkButton);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Displays a dialog with ok and cancel buttons.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="message">Dialog message.</param>
        /// <returns>Whether or not the user has pressed the ok button.</returns>
        protected async Task<bool> DisplayModelDialogOkCancel(string title, string message)
        {
            return await this.DisplayModelDialogOkCancel(title, message, Resx.AppResources.GeneralDialogOkButton, Resx.AppResources.GeneralDialogCancelButton);
        }

        /// <summary>
        /// Displays a dialog with ok and cancel buttons.
        /// </summary>
        /// <param name="title">Dialog title.</param>
        /// <param name="message">Dialog message.</param>
        /// <param name="acceptButtonText">OK button text.</param>
        /// <param name="cancelButtonText">Cancel button text.</param>
        /// <returns>Whether or not the user has pressed the ok button.</returns>
        protected async Task<bool> DisplayModelDialogOkCancel(string title, string message, string acceptButtonText, string cancelButtonText)
        {
            bool result = false;

            if (this.HasDialogService)
            {
                // False both on cancel and when there is no dialog service, so callers treat "no
                // dialog" as declined.
                result = await m_dialogService.DisplayAlertAsync(title, message, acceptButtonText, cancelButtonText);
            }

            return result;
        }

        /// <summary>
        /// Navigate to a new page.
        /// </summary>
        /// <param name="page">New page to navigate to.</param>
        protected async Task Navigate(string page)
        {
            if (this.HasNavigationService)
            {
                await m_navigationService.NavigateAsync(page);
            }
        }

        /// <summary>
        /// Navigate to a new page and include the given parameters.
        /// </summary>
        /// <param name="page">New page to navigate to.</param>
        /// <param name="parameters">Navigate parameters.</param>
        protected async Task Navigate(string page, Navigation.NavigationParameters parameters)
        {
            if (this.HasNavigationService)
            {
                await m_navigationService.NavigateAsync(page, parameters);
            }
        }

        /// <summary>
        /// Navigate to the previous page.
        /// </summary>
        protected async Task NavigateBack()
        {
            if (this.HasNavigationService)
            {
                await m_navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Navigate to the previous page and include the given parameters.
        /// </summary>
        /// <param name="parameters">Navigate parameters.</param>
        protected async Task NavigateBack(Navigation.NavigationParameters parameters)
        {
            if (this.HasNavigationService)
            {
                await m_navigationService.GoBackAsync(parameters);
            }
        }

        /// <summary>
        /// Navigate to a new page, clearing the navigation stack.
        /// </summary>
        /// <param name="page">New page to navigate to.</param>
        protected async Task NavigateClearStack(string page)
        {
            if (this.HasNavigationService)
            {
                // An absolute URI resets the navigation stack, so the new page cannot be navigated
                // back from.
                string url = string.Format("jumpmattablet:///{0}", page);
                await m_navigationService.NavigateAsync(new Uri(url, UriKind.Absolute));
            }
        }

        /// <summary>
        /// Navigate to a new page without modal navigation.
        /// </summary>
        /// <param name="page">New page to navigate to.</param>
        protected async Task NavigateNotModal(string page)
        {
            if (this.HasNavigationService)
            {
                await m_navigationService.NavigateAsync(page, useModalNavigation: false);
            }
        }

        /// <summary>
        /// Navigate to a new page without modal navigation and include the given parameters.
        /// </summary>
        /// <param name="page">New page to navigate to.</param>
        /// <param name="parameters">Navigate parameters.</param>
        protected async Task NavigateNotModal(string page, Navigation.NavigationParameters parameters)
        {
            if (this.HasNavigationService)
            {
                await m_navigationService.NavigateAsync(page, parameters, useModalNavigation: false);
            }
        }

        /// <summary>
        /// Triggered when the command lock has changed and we need to update commands.
        /// </summary>
        protected virtual void OnCommandLockChanged()
        {
            Xamarin.Forms.Command backNavigateCommand = (Xamarin.Forms.Command)this.BackNavigateCommand;
            backNavigateCommand.ChangeCanExecute();

            Xamarin.Forms.Command signOutCommand = (Xamarin.Forms.Command)this.SignOutCommand;
            signOutCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Verify an athlete via name and pin and sign them in as a valid athlete.
        /// </summary>
        /// <param name="name">Athletes name.</param>
        /// <param name="pin">Athletes pin.</param>
        /// <returns>Whether or not the athlete was found and signed in.</returns>
        protected bool SignIn(string name, string pin)
        {
            bool result = false;

            if (this.HasDatabaseService && this.HasSessionService)
            {
                int user_id = 0;
                double user_weight = 0.0;
                // Name and pin must both match; the out values are valid only when this returns
                // true.
                if (m_databaseService.VerifyAthlete(name, pin, ref user_id, ref user_weight))
                {
                    // The admin flag is read once at sign-in and kept in the session, not
                    // re-checked later.
                    m_sessionService.SignIn(name, user_id, user_weight, m_databaseService.IsAdminAccount(user_id));
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Command to handle back navigation.
        /// </summary>
        public ICommand BackNavigateCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Query as to whether the view model can perform a back navigation operation.
        /// </summary>
        /// <returns>Whether or not the view model allows the initiation of a back navigation operation.</returns>
        public virtual bool CanBack()
        {
            return !this.CommandLock;
        }

        /// <summary>
        /// Navigates back a page.
        /// </summary>
        public async Task BackNavigate()
        {
            await this.NavigateBack();
        }

        /// <summary>
        /// Sign out command.
        /// </summary>
        public ICommand SignOutCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Signs out the user.
        /// </summary>
        public async Task SignOut()
        {
            if (this.HasSessionService)
            {
                // Without a session service this still navigates to the user type page.
                m_sessionService.SignOut();
            }

            await this.NavigateClearStack("UserTypeSelectionPage");
        }

        /// <summary>
        /// Gets whether or not a user is signed in (either as a regular signed in users or an administrator).
        /// </summary>
        public bool IsSignedIn
        {
            get
            {
                return this.HasSessionService && m_sessionService.IsSignedIn;
            }
        }

        /// <summary>
        /// Gets whether or not the signed in user is an administrator.
        /// </summary>
        public bool IsSignedInUserAdmin
        {
            get
            {
                return this.HasSessionService && m_sessionService.IsSignedIn && m_sessionService.IsAdmin;
            }
        }

        /// <summary>
        /// Gets the signed in user's database id.
        /// </summary>
        public int SignedInUserDatabaseId
        {
            get
            {
                int id = 0;
                // Returns 0 when nobody is signed in, so 0 must not be a real database id.
                if (this.HasSessionService && m_sessionService.IsSignedIn)
                {
                    id = m_sessionService.UserDatabaseId;
                }
                return id;
            }
        }

        /// <summary>
        /// Gets the signed in users name (or guest if no user is signed in).
        /// </summary>
        public string SignedInUserName
        {
            get
            {
                string name = string.Empty;
                if (this.HasSessionService && m_sessionService.IsSignedIn)
                {
                    name = m_sessionService.UserName;
                }
                else
                {
                    name = Resx.AppResources.SignedInUserNameGuest;
                }
                return name;
            }
        }

        /// <summary>
        /// Gets or sets the signed in user's weight.
        /// </summary>
        public double SignedInUserWeight
        {
            get
            {
                double weight = 0.0;
                if (this.HasSessionService)
                {
                    // Unlike the id and name, this reads the session weight even when nobody is
                    // signed in.
                    weight = m_sessionService.UserWeight;
                }
                return weight;
            }
            set
            {
                if (this.HasSessionService)
                {
                    if (!Utilities.DoubleExtension.AlmostEqualTo(this.SignedInUserWeight, value))
                    {
                        // The session value changes only when it can also be saved, keeping the
                        // two in step.
                        if (this.HasDatabaseService)
                        {
                            m_sessionService.UserWeight = value;
                            // Writes the athlete's name and weight back under the session id on
                            // every change.
                            m_databaseService.UpdateAthlete(m_sessionService.UserDatabaseId, m_sessionService.UserName, m_sessionService.UserWeight);
                            this.RaisePropertyChanged("SignedInUserWeight");
                            this.RaisePropertyChanged("SignedInUserWeightInUnits");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the signed in users weight in the currently selected units.
        /// </summary>
        public double SignedInUserWeightInUnits
        {
            get
            {
                // Weight is held in grams, and the selected metric converts it for display.
                return this.WeightMetric.ConvertFromGrams(this.SignedInUserWeight);
            }
            set
            {
                if (this.HasSessionService)
                {
                    this.SignedInUserWeight = this.WeightMetric.ConvertToGrams(value);
                }
            }
        }

        /// <summary>
        /// Gets the current height units as a string.
        /// </summary>
        public string HeightUnits
        {
            get
            {
                return this.HeightMetric.Symbol;
            }
        }

        /// <summary>
        /// Gets the current height units as a string with a unit suffix.
        /// </summary>
        public string HeightUnitsPerSecond
        {
            get
            {
                return this.HeightMetric.Symbol + Resx.AppResources.UnitsPerSecondSuffix;
            }
        }

        /// <summary>
        /// Gets the currently selected height metric.
        /// </summary>
        protected Models.HeightMetric HeightMetric
        {
            get
            {
                // A new list is built on every read, so the metric always reflects the current
                // setting.
                Models.HeightMetricList height_units = new Models.HeightMetricList();
                return height_units.GetHeightMetricByValue(this.Settings.SelectedHeightMetricValue);
            }
        }

        /// <summary>
        /// Gets the current weight units as a string.
        /// </summary>
        public string WeightUnits
        {
            get
            {
                return this.WeightMetric.Symbol;
            }
        }

        /// <summary>
        /// Gets the currently selected weight metric.
        /// </summary>
        protected Models.WeightMetric WeightMetric
        {
            get
            {
                Models.WeightMetricList weight_units = new Models.WeightMetricList();
                return weight_units.GetWeightMetricByValue(this.Settings.SelectedWeightMetricValue);
            }
        }

        /// <summary>
        /// Gets the current jump mat version as in single, team, or unlimited.
        /// </summary>
        protected Models.JumpMatType JumpMatVersion
        {
            get
            {
                Models.JumpMatType jump_mat_version = null;
                if (this.HasDatabaseService)
                {
                    Models.JumpMatTypeList choices = new Models.JumpMatTypeList();
                    // Unknown stored values resolve to the Single edition; null is returned only
                    // when there is no database service.
                    jump_mat_version = choices.GetJumpMatTypeByValue(m_databaseService.JumpMatType);
                }

                return jump_mat_version;
            }
        }

        /// <summary>
        /// Gets the currently paired device's name.
        /// </summary>
        protected string PairedDeviceName
        {
            get
            {
                string name = string.Empty;
                if (this.HasDatabaseService)
                {
                    name = m_databaseService.PairedDeviceName;
                }
                return name;
            }
        }
    }    
}
