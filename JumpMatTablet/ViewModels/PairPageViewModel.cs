/*
 * Drives the pairing page. It tracks Bluetooth state and the latest mat input from MessagingCenter
 * messages, and turns them into a status text and colour. It lets the user pair the connected
 * device by name. OnNavigatingTo subscribes to the messages and seeds state from the Bluetooth
 * service, and OnNavigatedFrom turns the LED off and unsubscribes, so those two calls work as a
 * pair. Pair stores the name, verifies the hardware against a licence list, records the mat type,
 * reports the result in dialogs and then navigates on.
 */
using JumpMatTablet.Bluetooth.Models;
using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Models;
using JumpMatTablet.Resx;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Utilities;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;

namespace JumpMatTablet.ViewModels
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class PairPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Address of the licence CSV that Pair hands to the verify service along with the device
        /// name.
        /// </summary>
        private const string LICENSE_CSV_DOWNLOAD = "http://www.jumpmat-vendor.example/JumpMat-serial-dispatch-information.csv";

        /// <summary>
        /// Only used in Pair; if it is null, Pair does nothing.
        /// </summary>
        private readonly IVerifyHardwareService m_verifyHardwareService = null;

        /// <summary>
        /// Backing field for BluetoothState; it stays UNKNOWN until OnNavigatingTo reads the
        /// service's current state.
        /// </summary>
        private BLUETOOTH_STATE m_bluetoothState = BLUETOOTH_STATE.UNKNOWN;
        /// <summary>
        /// Last mat input received; while it is null, JumpMatStatus omits the on/off suffix for a
        /// connected mat.
        /// </summary>
        private InputMessage m_inputEvent = null;

        private string m_deviceName = string.Empty;

        /// <summary>
        /// True when the page was opened during an admin sign-up; it blocks back navigation and
        /// makes Pair continue to user type selection.
        /// </summary>
        private bool m_adminSignUp = false;

        public PairPageViewModel
        (
            INavigationService navigationService,
            IPageDialogService dialog_service,
            IDatabaseService database_service,
            IDeviceInfoService device_info_service,
            IBluetoothService bluetooth_service,
            ISessionService session_service,
            IVerifyHardwareService verify_hardware_service
        )
            : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            m_verifyHardwareService = verify_hardware_service;

            // CommandLock stops a second tap from starting another Pair while one is still
            // awaiting verification or dialogs; CanPair is the enable test.
            PairCommand = new Command(async () =>
            {
                if (!CommandLock)
                {
                    CommandLock = true;
                    await Pair();
                    CommandLock = false;
                }
            }, CanPair);
        }

        /// <summary>
        /// Returns a hex colour for the connection indicator: the JumpMatGreen application resource
        /// when a mat is connected, and JumpMatRed for every other state.
        /// </summary>
        public string BluetoothConnectionColour
        {
            get
            {
                string hex = "#000000";
                string resource = "JumpMatRed";

                switch (BluetoothState)
                {
                    case BLUETOOTH_STATE.JUMPMAT_CONNECTED: resource = "JumpMatGreen"; break;
                    default: resource = "JumpMatRed"; break;
                }

                object resource_obj = Xamarin.Forms.Application.Current.Resources[resource];

                // If the resource is missing or is not a Color, the default #000000 is returned.
                if (null != resource_obj)
                {
                    if (resource_obj is Color resource_color)
                    {
                        hex = resource_color.GetHexString();
                    }
                }

                return hex;
            }
        }
        /// <summary>
        /// Maps the Bluetooth state to a localized label, and TURNING_ON reuses the ON label. For a
        /// connected mat with an active input message, the text is the connected prefix, a comma
        /// and the on suffix; an inactive message gives the off suffix.
        /// </summary>
        public string JumpMatStatus
        {
            get
            {
                string status = string.Empty;

                switch (BluetoothState)
                {
                    case BLUETOOTH_STATE.NO_HARDWARE: status = AppResources.GeneralBluetoothNoHardwareLabel; break;
                    case BLUETOOTH_STATE.NOT_AUTHORISED: status = AppResources.GeneralBluetoothNotAuthorisedLabel; break;
                    case BLUETOOTH_STATE.TURNING_OFF: status = AppResources.GeneralBluetoothTurningOffLabel; break;
                    case BLUETOOTH_STATE.OFF: status = AppResources.GeneralBluetoothOffLabel; break;
                    case BLUETOOTH_STATE.ON: status = AppResources.GeneralBluetoothOnLabel; break;
                    case BLUETOOTH_STATE.TURNING_ON: status = AppResources.GeneralBluetoothOnLabel; break;
                    case BLUETOOTH_STATE.JUMPMAT_CONNECTED: status = AppResources.PairPageJumpMatConnectedStatusPrefixLabel;
                        if(null != InputEvent)
                        {
                            status += ", ";
                            status += InputEvent.Active ? AppResources.PairPageJumpMatConnectedStatusOnSuffixLabel : AppResources.PairPageJumpMatConnectedStatusOffSuffixLabel;
                        }
                        break;
                    case BLUETOOTH_STATE.EXCEPTION_CONNECT: status = AppResources.GeneralBluetoothConnectExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_SUBSCRIBE: status = AppResources.GeneralBluetoothSubscribeExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_WRITE_LED: status = AppResources.GeneralBluetoothWriteLEDExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_GET_SERVICES: status = AppResources.GeneralBluetoothGetServicesExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_GET_JUMP_MAT_SERVICE: status = AppResources.GeneralBluetoothGetJumpMatServiceExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_DISCONNECT: status = AppResources.GeneralBluetoothDisconnectExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_DEVICE_DISCOVERED: status = AppResources.GeneralBluetoothDeviceDiscoveredExceptionLabel; break;
                    case BLUETOOTH_STATE.EXCEPTION_GET_CHARACTERISTIC: status = AppResources.GeneralBluetoothGetCharactereisticExceptionLabel; break;

                    // UNKNOWN and any state not listed share the unknown label.
                    case BLUETOOTH_STATE.UNKNOWN:
                    default: status = AppResources.GeneralBluetoothStateUnknownLabel; break;
                }

                return status;
            }
        }

        /// <summary>
        /// The setter acts only when the value differs. It then notifies DeviceName and
        /// HasDeviceName and re-evaluates PairCommand, because CanPair depends on the name.
        /// </summary>
        public string DeviceName
        {
            get => m_deviceName; set
            {
                if (0 != string.Compare(m_deviceName, value))
                {
                    m_deviceName = value;
                    RaisePropertyChanged(nameof(DeviceName));
                    RaisePropertyChanged(nameof(HasDeviceName));
                    ((Command)PairCommand).ChangeCanExecute();
                }
            }
        }
        /// <summary>
        /// A whitespace-only name counts as absent, so PairCommand stays disabled for it.
        /// </summary>
        public bool HasDeviceName => !string.IsNullOrWhiteSpace(DeviceName);

        /// <summary>
        /// Set from OnNavigatingTo and the connection message handler. A change refreshes colour
        /// and status and copies the service's device name into DeviceName, which can in turn
        /// enable pairing. Setting the same value does none of this.
        /// </summary>
        private BLUETOOTH_STATE BluetoothState
        {
            get => m_bluetoothState; set
            {
                if (m_bluetoothState != value)
                {
                    m_bluetoothState = value;
                    RaisePropertyChanged(nameof(BluetoothConnectionColour));
                    RaisePropertyChanged(nameof(JumpMatStatus));
                    if (HasBluetoothService)
                    {
                        DeviceName = m_bluetoothService.DeviceName;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one notifies on every set, even of the same value, so the
        /// status text follows each new message.
        /// </summary>
        private InputMessage InputEvent
        {
            get => m_inputEvent; set
            {
                m_inputEvent = value;
                RaisePropertyChanged(nameof(InputEvent));
                RaisePropertyChanged(nameof(JumpMatStatus));
            }
        }

        /// <summary>
        /// A change re-evaluates the back command, because CanBack depends on this flag.
        /// </summary>
        private bool IsAdminSignUp
        {
            get => m_adminSignUp; set
            {
                if(value != m_adminSignUp)
                {
                    m_adminSignUp = value;
                    RaisePropertyChanged(nameof(IsAdminSignUp));
                    ((Command)BackNavigateCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// During an admin sign-up the user cannot go back and must finish pairing, which then
        /// navigates forward.
        /// </summary>
        public override bool CanBack()
        {
            return (!IsAdminSignUp && base.CanBack());
        }

        public ICommand PairCommand { get; protected set; }
        /// <summary>
        /// Enabled only when no command is running and a non-blank device name is known.
        /// </summary>
        public bool CanPair()
        {
            return (false == CommandLock && HasDeviceName);
        }
        public async System.Threading.Tasks.Task Pair()
        {
            // Without the dialog, database and verify services, the method returns without pairing
            // or navigating.
            if (HasDialogService && HasDatabaseService && null != m_verifyHardwareService)
            {
                // First of all this device needs to be set as the paired device
                m_databaseService.SetPairedDeviceName(DeviceName);
                // Reads the paired name back and stops with an error dialog if it does not match
                // the current name, ignoring case.
                if (0 != string.Compare(PairedDeviceName, DeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    await DisplayModelDialogOk(AppResources.PairPagePairErrorDialogTitle, AppResources.PairPagePairDeviceNameErrorDialogBody);
                    return;
                }

                // Next step is to verify the hardware, which will set the JumpMat hardware type.

                VERIFICATION_STATE verification = await m_verifyHardwareService.Verify(LICENSE_CSV_DOWNLOAD, DeviceName);

                // Maps the verification result to a stored type: TEAM gives 2 and UNLIMITED gives
                // 3. SINGLE, every error and any other result give 1, so a failed check still
                // records type 1.
                int type_value = 1;
                switch(verification)
                {
                    case VERIFICATION_STATE.SUCCESS_TYPE_TEAM: type_value = 2; break;
                    case VERIFICATION_STATE.SUCCESS_TYPE_UNLIMITED: type_value = 3; break;
                    default:
                    case VERIFICATION_STATE.SUCCESS_TYPE_SINGLE: type_value = 1; break;
                }
                m_databaseService.SetJumpMatType(type_value);
                // If JumpMatVersion does not report the value just stored, a type error dialog is
                // shown, but the flow carries on.
                if(JumpMatVersion.EnumValue != type_value)
                {
                    await DisplayModelDialogOk(AppResources.PairPagePairErrorDialogTitle, AppResources.PairPagePairTypeErrorDialogBody);
                }

                // And if the verification succeeded then there is a success message, if not then the user has to be notified.

                if(  VERIFICATION_STATE.SUCCESS_TYPE_SINGLE == verification 
                    || VERIFICATION_STATE.SUCCESS_TYPE_TEAM == verification 
                    || VERIFICATION_STATE.SUCCESS_TYPE_UNLIMITED == verification )
                {
                    JumpMatTypeList jump_mat_type_list = new JumpMatTypeList();
                    // Looks up the type's display name for the success message, which is formatted
                    // with the device name and that type name.
                    JumpMatType type = jump_mat_type_list.GetJumpMatTypeByValue(type_value);
                    await DisplayModelDialogOk(AppResources.PairPagePairSuccessDialogTitle, string.Format(AppResources.PairPagePairSuccessfullyPairedDialogBody, DeviceName, type.Name));
                }
                else
                {
                    string error = string.Empty;
                    // The success cases are listed here only to reach the unknown-issue text; this
                    // branch is entered only for results that are not one of them.
                    switch(verification)
                    {
                        case VERIFICATION_STATE.ERROR: error = AppResources.PairPageVerificationErrorDialogError; break;
                        case VERIFICATION_STATE.ERROR_NO_ENTRY: error = AppResources.PairPageVerificationErrorDialogNoEntry; break;
                        case VERIFICATION_STATE.ERROR_NO_NETWORK: error = AppResources.PairPageVerificationErrorDialogNoNetwork; break;
                        case VERIFICATION_STATE.ERROR_EXCEPTION: error = AppResources.PairPageVerificationErrorDialogException; break;
                        case VERIFICATION_STATE.SUCCESS_TYPE_SINGLE:
                        case VERIFICATION_STATE.SUCCESS_TYPE_TEAM:
                        case VERIFICATION_STATE.SUCCESS_TYPE_UNLIMITED:
                        default: error = AppResources.PairPageVerificationErrorDialogUnknownIssue; break;
                    }

                    // The dialog's cancel button is the contact option, so a false response means
                    // the user chose contact and the contact URL is opened.
                    bool dialog_response = await DisplayModelDialogOkCancel(AppResources.PairPagePairErrorDialogTitle, string.Format(AppResources.PairPageVerificationErrorDialogBody, error), AppResources.PairPageVerificationErrorDialogOk, AppResources.PairPageVerificationErrorDialogContact);
                    if(false == dialog_response)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Device.OpenUri(new Uri(CONTACT_EVDERIA_SCOREBOARDS_URL));
                        }
                        else if (Device.RuntimePlatform == Device.Android)
                        {
                            Device.OpenUri(new Uri(CONTACT_EVDERIA_SCOREBOARDS_URL));
                        }
                    }
                }
                
                // Runs after success or error alike: an admin sign-up continues to user type
                // selection, and otherwise the page goes back.
                if(IsAdminSignUp)
                {
                    await Navigate("UserTypeSelectionPage");
                }
                else
                {
                    await NavigateBack();
                }
            }
        }

        /// <summary>
        /// Subscribes first, then clears the name and seeds input and state from the service.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            SubscribeToBluetoothEvents();
            DeviceName = string.Empty;
            if (HasBluetoothService)
            {
                // Set through the field, so no notification is raised; JumpMatStatus reads the
                // value when the BluetoothState set below raises its change.
                m_inputEvent = null != m_bluetoothService.LastInputMessage ? new InputMessage(m_bluetoothService.LastInputMessage) : null;
                BluetoothState = m_bluetoothService.CurrentState;
            }
            else
            {
                BluetoothState = BLUETOOTH_STATE.UNKNOWN;
            }
            // Reset through the field on each visit. When the parameter is present and non-null,
            // it must be a boxed bool, or the cast throws.
            m_adminSignUp = false;
            if(parameters.ContainsKey(UserSignUpPageViewModel.PARAMETER_SIGN_UP_ADMIN))
            {
                object admin_signup = parameters[UserSignUpPageViewModel.PARAMETER_SIGN_UP_ADMIN];
                if(null != admin_signup)
                {
                    IsAdminSignUp = (bool)admin_signup;
                }
            }
        }
        /// <summary>
        /// Turns the mat LED off and drops the subscriptions, so the handlers stop updating this
        /// view model once the page is left.
        /// </summary>
        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            if (HasBluetoothService)
            {
                m_bluetoothService.CurrentLEDState = LED_STATE.OFF;
            }
            UnSubscribeToBluetoothEvents();
        }

        private void SubscribeToBluetoothEvents()
        {
            // Both messages are matched by the PrismApplication sender type and these exact
            // message names.
            Xamarin.Forms.MessagingCenter.Subscribe<Prism.Unity.PrismApplication, BLUETOOTH_STATE>(this, "BluetoothConnectionMessagingCenterEventMessage", OnBluetoothConnectionMessagingCenterMessage);
            Xamarin.Forms.MessagingCenter.Subscribe<Prism.Unity.PrismApplication, InputMessage>(this, "BluetoothInputMessagingCenterEventMessage", OnBluetoothInputMessagingCenterMessage);
        }
        private void UnSubscribeToBluetoothEvents()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<Prism.Unity.PrismApplication, BLUETOOTH_STATE>(this, "BluetoothConnectionMessagingCenterEventMessage");
            Xamarin.Forms.MessagingCenter.Unsubscribe<Prism.Unity.PrismApplication, InputMessage>(this, "BluetoothInputMessagingCenterEventMessage");
        }

        /// <summary>
        /// CanPair reads CommandLock, so each lock change refreshes whether PairCommand is enabled.
        /// </summary>
        protected override void OnCommandLockChanged()
        {
            base.OnCommandLockChanged();
            ((Command)PairCommand).ChangeCanExecute();
        }

        private void OnBluetoothConnectionMessagingCenterMessage(object app, BLUETOOTH_STATE state)
        {
            // Messages arrive on the sender's thread, and the setters raise property changes for
            // bound UI, so the setters run on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                BluetoothState = state;
            });
        }
        private void OnBluetoothInputMessagingCenterMessage(object app, InputMessage event_message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Stores a new InputMessage built from the received one, or null when the message
                // carries none.
                InputEvent = null != event_message ? new InputMessage(event_message) : null;
            });
        }
    }
}
