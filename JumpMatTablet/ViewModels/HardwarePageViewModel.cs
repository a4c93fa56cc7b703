/*
 * Drives a hardware test page that mirrors the Bluetooth service's connection state and last mat
 * input, and lets the user switch the mat's LEDs. On navigating to the page it turns all three
 * LEDs off, subscribes to two MessagingCenter messages from the Prism application, then seeds its
 * state from the service. On leaving, it switches the LEDs off and unsubscribes. Incoming messages
 * are moved onto the main thread before they update the private BluetoothState and InputEvent
 * properties. Those properties raise change notifications for the derived colour, status and input
 * strings, and each LED toggle sends the combined LED state to the service.
 */
using System;

using Prism.Navigation;
using Prism.Services;

using Xamarin.Forms;

using JumpMatTablet.Database.Models;
using JumpMatTablet.Database.Services;
using JumpMatTablet.DependencyServices;
using JumpMatTablet.Bluetooth.Models;
using JumpMatTablet.Bluetooth.Services;
using JumpMatTablet.Resx;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Utilities;

namespace JumpMatTablet.ViewModels
{
    public class HardwarePageViewModel : BasePageViewModel
    {

        #region Fields

        /// <summary>
        /// Starts as UNKNOWN, so the status reads as unknown until OnNavigatingTo seeds it from the
        /// service.
        /// </summary>
        private BLUETOOTH_STATE m_bluetoothState;
        /// <summary>
        /// Null means JumpMatInput shows the no-input label instead of a message.
        /// </summary>
        private InputMessage m_inputEvent;
        /// <summary>
        /// The three LED flags are combined by SetLED into a single LED_STATE, so each flag is only
        /// meaningful together with the other two.
        /// </summary>
        private bool m_amberLED;
        private bool m_greenLED;
        private bool m_redLED;
        /// <summary>
        /// Starts empty rather than null, and is only refreshed from the service when
        /// BluetoothState actually changes.
        /// </summary>
        private string m_deviceName;

        #endregion

        #region Constructor

        public HardwarePageViewModel
        (
            INavigationService navigationService, 
            IPageDialogService dialog_service,
            IDatabaseService database_service,
            IDeviceInfoService device_info_service,
            IBluetoothService bluetooth_service,
            ISessionService session_service
        )
            : base(navigationService, dialog_service, database_service, device_info_service, bluetooth_service, session_service)
        {
            m_bluetoothState    = BLUETOOTH_STATE.UNKNOWN;
            m_inputEvent        = null;
            m_amberLED          = false;
            m_greenLED          = false;
            m_redLED            = false;
            m_deviceName        = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns green only for JUMPMAT_CONNECTED and red for every other state, including the
        /// error states. If the looked-up resource is null or not a Color, the result stays
        /// "#000000".
        /// </summary>
        public string BluetoothConnectionColour
        {
            get
            {
                var colour_str  = "#000000";
                var colour_name = "JumpMatRed";
            
                switch(BluetoothState)
                {
                    case BLUETOOTH_STATE.JUMPMAT_CONNECTED:
                        colour_name = "JumpMatGreen";
                        break;

                    default:
                        colour_name = "JumpMatRed";
                        break;

                }

                var colour = Application.Current.Resources[colour_name];
                if(colour != null)
                {
                    if(colour is Color)
                    { colour_str = StringUtilities.GetHexString((Color)colour); }
                }

                return colour_str; 
            }
        }

        /// <summary>
        /// Maps each state to a localised label; UNKNOWN and any value not listed here fall through
        /// to the unknown label.
        /// </summary>
        public string BluetoothConnectionStatus
        {
            get
            {

                string desc = string.Empty;
                switch (BluetoothState)
                {
                    case BLUETOOTH_STATE.NO_HARDWARE:
                        desc = AppResources.GeneralBluetoothNoHardwareLabel;
                        break;

                    case BLUETOOTH_STATE.NOT_AUTHORISED:
                        desc = AppResources.GeneralBluetoothNotAuthorisedLabel;
                        break;

                    case BLUETOOTH_STATE.TURNING_OFF:
                        desc = AppResources.GeneralBluetoothTurningOffLabel;
                        break;

                    case BLUETOOTH_STATE.OFF:
                        desc = AppResources.GeneralBluetoothOffLabel;
                        break;

                    // TURNING_ON deliberately shares the ON label, so the page cannot tell the two
                    // apart.
                    case BLUETOOTH_STATE.TURNING_ON:
                        desc = AppResources.GeneralBluetoothOnLabel;
                        break;

                    case BLUETOOTH_STATE.ON:
                        desc = AppResources.GeneralBluetoothOnLabel;
                        break;

                    case BLUETOOTH_STATE.JUMPMAT_CONNECTED:
                        desc = AppResources.GeneralBluetoothJumpMatConnectedLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_CONNECT:
                        desc = AppResources.GeneralBluetoothConnectExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_SUBSCRIBE:
                        desc = AppResources.GeneralBluetoothSubscribeExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_WRITE_LED:
                        desc = AppResources.GeneralBluetoothWriteLEDExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_GET_SERVICES:
                        desc = AppResources.GeneralBluetoothGetServicesExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_GET_JUMP_MAT_SERVICE:
                        desc = AppResources.GeneralBluetoothGetJumpMatServiceExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_DISCONNECT:
                        desc = AppResources.GeneralBluetoothDisconnectExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_DEVICE_DISCOVERED:
                        desc = AppResources.GeneralBluetoothDeviceDiscoveredExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.EXCEPTION_GET_CHARACTERISTIC:
                        desc = AppResources.GeneralBluetoothGetCharactereisticExceptionLabel;
                        break;

                    case BLUETOOTH_STATE.UNKNOWN:
                    default:
                        desc = AppResources.GeneralBluetoothStateUnknownLabel;
                        break;

                }

                return desc;

            }
        }

        /// <summary>
        /// None of the LED setters raise PropertyChanged, and each one writes the full combined LED
        /// state to the service, not just the changed LED.
        /// </summary>
        public bool AmberLED
        {
            get
            {
                return m_amberLED;
            }
            set
            {
                m_amberLED = value;
                SetLED();
            }
        }

        public bool GreenLED
        {
            get
            {
                return m_greenLED;
            }
            set
            {
                m_greenLED = value;
                SetLED();
            }
        }

        public bool RedLED
        {
            get
            {
                return m_redLED;
            }
            set
            {
                m_redLED = value;
                SetLED();
            }
        }

        /// <summary>
        /// Relies on InputMessage.ToString for its text; the InputEvent setter raises this
        /// property's notification.
        /// </summary>
        public string JumpMatInput
        {
            get
            {
                string input_str = AppResources.HardwarePageNoInputLabel;
                if(m_inputEvent != null)
                    { input_str = m_inputEvent.ToString(); }
                return input_str;
            }
        }

        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
            set
            {
                // A notification is raised only when the name actually differs, so repeated
                // refreshes with the same name cause no UI updates.
                if(string.Compare(m_deviceName, value) != 0)
                {
                    m_deviceName = value;
                    RaisePropertyChanged("DeviceName");
                }
            }
        }

        /// <summary>
        /// Kept private; bindings see state changes only through the colour and status
        /// notifications raised here. The device name is re-read from the service only on a real
        /// state change, so a rename without a state change is not shown.
        /// </summary>
        private BLUETOOTH_STATE BluetoothState
        {
            get
            {
                return m_bluetoothState;
            }
            set
            {
                if (m_bluetoothState != value)
                {
                    m_bluetoothState = value;
                    RaisePropertyChanged("BluetoothConnectionColour");
                    RaisePropertyChanged("BluetoothConnectionStatus");
                    if(HasBluetoothService == true)
                    {
                        DeviceName = m_bluetoothService.DeviceName;
                    }
                }
            }
        }

        /// <summary>
        /// Raises notifications on every assignment, even with an equal value, so each received
        /// input refreshes the displayed text.
        /// </summary>
        private InputMessage InputEvent
        {
            get
            {
                return m_inputEvent;
            }
            set
            {
                m_inputEvent = value;
                RaisePropertyChanged("InputEvent");
                RaisePropertyChanged("JumpMatInput");
            }
        }

        #endregion

        #region INavigationAware

        public override void OnNavigatingTo(NavigationParameters parameters)
        {

            // The fields are written directly and SetLED is called once, so the service receives a
            // single all-off state instead of one write per LED.
            m_amberLED = false;
            m_greenLED = false;
            m_redLED   = false;
            SetLED();
            
            // Messages only report changes after subscription, so the current state and last input
            // are read from the service right afterwards.
            SubscribeToBluetoothEvents();

            if (HasBluetoothService == true)
            {
                BluetoothState  = m_bluetoothService.CurrentState;
                InputEvent      = m_bluetoothService.LastInputMessage;
            }
            else
            {
                // Without a service the page shows the unknown status and the no-input label.
                BluetoothState  = BLUETOOTH_STATE.UNKNOWN;
                InputEvent      = null;
            }
        }

        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            if (HasBluetoothService == true)
            {
                // Only the device LEDs are switched off here; the three flags keep their values
                // until the next OnNavigatingTo resets them.
                m_bluetoothService.CurrentLEDState = LED_STATE.OFF;
            }

            UnSubscribeToBluetoothEvents();
        }

        #endregion

        #region Bluetooth Event Handlers

        private void SubscribeToBluetoothEvents()
        {
            // Messages are matched by sender type and message string, and the unsubscribe calls
            // below must use exactly the same type arguments and strings to remove these handlers.
            MessagingCenter.Subscribe<Prism.Unity.PrismApplication, BLUETOOTH_STATE>(this, "BluetoothConnectionMessagingCenterEventMessage", OnBluetoothConnectionMessagingCenterMessage);
            MessagingCenter.Subscribe<Prism.Unity.PrismApplication, InputMessage>(this, "BluetoothInputMessagingCenterEventMessage", OnBluetoothInputMessagingCenterMessage);
        }

        private void UnSubscribeToBluetoothEvents()
        {
            MessagingCenter.Unsubscribe<Prism.Unity.PrismApplication, BLUETOOTH_STATE>(this, "BluetoothConnectionMessagingCenterEventMessage");
            MessagingCenter.Unsubscribe<Prism.Unity.PrismApplication, InputMessage>(this, "BluetoothInputMessagingCenterEventMessage");
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void OnCommandLockChanged()
        {

            base.OnCommandLockChanged();

        }

        private void OnBluetoothConnectionMessagingCenterMessage(object app, BLUETOOTH_STATE state)
        {
            // The update runs on the main thread because setting BluetoothState raises property
            // notifications that drive bound UI.
            Device.BeginInvokeOnMainThread(()=>
            {
                BluetoothState = state;
            });
        }

        private void OnBluetoothInputMessagingCenterMessage(object app, InputMessage event_message)
        {
            Device.BeginInvokeOnMainThread(()=>
            {
                // Stores a new InputMessage built from the received one rather than the sender's
                // instance; a null message restores the no-input label.
                InputEvent = event_message != null ? new InputMessage(event_message) : null;
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the flag values onto OFF, so with amber and red on the state becomes OFF + AMBER +
        /// RED and green contributes nothing. Without a Bluetooth service nothing is written, but
        /// the flags still hold their new values.
        /// </summary>
        private void SetLED()
        {

            if (HasBluetoothService == true)
            {

                LED_STATE state     = LED_STATE.OFF;
                if(m_amberLED == true) { state+=(int)LED_STATE.AMBER; }
                if(m_greenLED == true) { state+=(int)LED_STATE.GREEN; }
                if(m_redLED   == true) { state+=(int)LED_STATE.RED;   }
                m_bluetoothService.CurrentLEDState = state;
            }

        }

        #endregion

    }

}
