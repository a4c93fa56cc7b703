using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Models;
using JumpMatTablet.Session.Services;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace JumpMatTablet.ViewModels
{
    /// <summary>
    /// This is the viewmodel for the jump mode selection page of the app.
    ///   This provides the functionality to navigate to the primary pages:
    ///     test
    ///     data
    ///     progress
    ///     admin
    /// </summary>
    public class JumpModeSelectionPageViewModel : BasePageViewModel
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
        public JumpModeSelectionPageViewModel(INavigationService navigationService, IPageDialogService dialog_service, IDatabaseService database_service, IDeviceInfoService device_info_service, IBluetoothService bluetooth_service, ISessionService session_service) :
            base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            // Data, progress, export and admin use their own can-execute methods that also check
            // sign-in; jump testing checks only the lock, so guests can still run tests.
            DataNavigateCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await DataNavigate(); CommandLock = false; } }, CanDataNavigate);
            JumpModeNavigateCommand = new Command<object>(async (object obj) => { if (!CommandLock) { CommandLock = true; await JumpModeNavigate(obj); CommandLock = false; } }, (object obj) => { return !CommandLock; });
            ProgressNavigateCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await ProgressNavigate(); CommandLock = false; } }, CanProgressNavigate);
            AdminNavigateCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await AdminNavigate(); CommandLock = false; } }, CanAdminNavigate);
            ExportNavigateCommand = new Command(async () => { if (!CommandLock) { CommandLock = true; await ExportNavigate(); CommandLock = false; } }, CanExportNavigate);
        }

        /// <summary>
        /// Command to navigate to the data page
        /// </summary>
        public System.Windows.Input.ICommand DataNavigateCommand { get; protected set; }
        /// <summary>
        /// Determines if the navigation to the data page is possible
        /// </summary>
        /// <returns></returns>
        public bool CanDataNavigate()
        {
            // Guests (not signed in) can't open the data page.
            return !CommandLock && IsSignedIn;
        }
        /// <summary>
        /// navigate to the data page
        /// </summary>
        public async System.Threading.Tasks.Task DataNavigate()
        {
            await Navigate("DataPage");
        }

        /// <summary>
        /// Command to navigate to the jump mode page
        /// </summary>
        public System.Windows.Input.ICommand JumpModeNavigateCommand { get; protected set; }
        /// <summary>
        /// navigate to the jump mode page
        /// </summary>
        /// <param name="obj">jump type value object to be sent to the jump page (as the int value)</param>
        public async System.Threading.Tasks.Task JumpModeNavigate(object obj)
        {
            // The view passes the jump type as a boxed int; any other type, including a string
            // from XAML, is ignored and nothing happens.
            if (obj is int jumpTypeValue)
            {
                var jumpTypeList = new JumpMatTablet.Models.JumpTypeList();
                // An int with no matching jump type returns null, and the tap then does nothing.
                var jumpType = jumpTypeList.GetJumpTypeByValue(jumpTypeValue);
                if (jumpType != null)
                {
                    var parameters = new NavigationParameters();
                    // The test page receives the jump type object itself, not the int value.
                    parameters.Add(PARAMETER_NAME_JUMP_TYPE, jumpType);
                    await Navigate("TestPage", parameters);
                }
            }
        }

        /// <summary>
        /// Command to navigate to the progress page
        /// </summary>
        public System.Windows.Input.ICommand ProgressNavigateCommand { get; protected set; }
        /// <summary>
        /// Determines if the navigation to the progress page is possible
        /// </summary>
        /// <returns></returns>
        public bool CanProgressNavigate()
        {
            // Guests (not signed in) can't open the progress page.
            return !CommandLock && IsSignedIn;
        }
        /// <summary>
        /// navigate to the progress page
        /// </summary>
        public async System.Threading.Tasks.Task ProgressNavigate()
        {
            await Navigate("ProgressPage");
        }

        /// <summary>
        /// Command to navigate to the export page
        /// </summary>
        public System.Windows.Input.ICommand ExportNavigateCommand { get; protected set; }
        /// <summary>
        /// Determines if the navigation to the export page is possible
        /// </summary>
        /// <returns></returns>
        public bool CanExportNavigate()
        {
            // Guests (not signed in) can't open the export page.
            return !CommandLock && IsSignedIn;
        }
        /// <summary>
        /// navigate to the export page
        /// </summary>
        public async System.Threading.Tasks.Task ExportNavigate()
        {
            await Navigate("ExportPage");
        }

        /// <summary>
        /// Command to navigate to the admin page
        /// </summary>
        public System.Windows.Input.ICommand AdminNavigateCommand { get; protected set; }
        /// <summary>
        /// Determines if the navigation to the admin page is possible
        /// </summary>
        /// <returns></returns>
        public bool CanAdminNavigate()
        {
            // Only a signed-in admin may open the admin page; an ordinary signed-in athlete is
            // refused.
            return !CommandLock && IsSignedInUserAdmin;
        }
        /// <summary>
        /// navigate to the admin page
        /// </summary>
        public async System.Threading.Tasks.Task AdminNavigate()
        {
            await Navigate("AdminPage");
        }

        /// <summary>
        /// Called when the command lock has changed
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            // The can-execute results for sign-in and admin are re-read only here, so they change
            // only when the command lock changes, not when sign-in state changes on its own.
            base.OnCommandLockChanged();
            ((Command)DataNavigateCommand).ChangeCanExecute();
            ((Command)JumpModeNavigateCommand).ChangeCanExecute();
            ((Command)ProgressNavigateCommand).ChangeCanExecute();
            ((Command)AdminNavigateCommand).ChangeCanExecute();
            ((Command)ExportNavigateCommand).ChangeCanExecute();
        }
    }
}
