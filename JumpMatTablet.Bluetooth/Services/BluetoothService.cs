/*
 * Finds, connects to and listens to a BLE device whose name starts with a fixed prefix, and
 * publishes its connection state and decoded inputs through MessagingCenter. The constructor hooks
 * the adapter events, publishes the current state and schedules a scan. Discovering a matching
 * device stops the scan and connects, the connected event schedules a subscription to the
 * notification characteristic, and each notification becomes an InputMessage sent by SetInput.
 * Losing or dropping the connection unhooks that characteristic, clears the cached input and
 * schedules a fresh scan, so the service keeps retrying on its own.
 */
using System;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using JumpMatTablet.Bluetooth.Models;
using Prism.Unity;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace JumpMatTablet.Bluetooth.Services
{
    public class BluetoothService : IBluetoothService
    {
        #region Constants

        /// <summary>
        /// Both events go out with the application as sender. The connection event carries a
        /// BLUETOOTH_STATE that covers both adapter states and error codes, and the input event
        /// carries an InputMessage or null.
        /// </summary>
        public const string BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE = "BluetoothConnectionMessagingCenterEventMessage";
        public const string BLUETOOTH_INPUT_MESSAGING_CENTER_EVENT_MESSAGE = "BluetoothInputMessagingCenterEventMessage";

        private const string JUMP_MAT_DEVICE_NAME_PREFIX = "JM_";

        /// <summary>
        /// Prefixes are matched case-insensitively against the start of each Guid's string form, so
        /// only the first eight hex digits identify the service and characteristics.
        /// </summary>
        private const string JUMP_MAT_SERVICE_GUID_PREFIX = "0000dead";
        private const string JUMP_MAT_SERVICE_CHARACTERISTIC_EVENT_GUID_PREFIX = "0000f001";
        private const string JUMP_MAT_SERVICE_CHARACTERISTIC_GUID_LED_PREFIX = "0000f003";
        private const string JUMP_MAT_SERVICE_CHARACTERISTIC_GUID_SOUND_PREFIX = "0000f004";

        /// <summary>
        /// Delays in seconds for the one-shot timers that start a scan and a subscription.
        /// </summary>
        private const int SCHEDULE_CONNECTION_DELAY = 3;
        private const int SCHEDULE_SUBSCRIPTION_DELAY = 1;

        #endregion

        #region Private members

        private readonly IBluetoothLE m_bluetoothLE;

        /// <summary>
        /// Copy of the last published input; null when no device is connected or no input has
        /// arrived since the last reset.
        /// </summary>
        private InputMessage m_input;

        /// <summary>
        /// Kept so ResetConnectionCache can unhook OnJumpMatEvent from the characteristic it was
        /// attached to.
        /// </summary>
        private ICharacteristic m_inputCharacteristic;

        /// <summary>
        /// True while a discovery callback is stopping the scan and connecting; it stops a second
        /// discovery from starting another connection.
        /// </summary>
        private bool m_connecting;

        #endregion

        #region Public constructors
        
        public BluetoothService()
        {
            // Runs before m_bluetoothLE is set; it only touches the characteristic field, which is
            // still null, and publishes a null input.
            ResetConnectionCache();

            m_bluetoothLE = CrossBluetoothLE.Current;
            m_bluetoothLE.StateChanged += OnStateChanged;

            m_bluetoothLE.Adapter.DeviceDiscovered += OnDeviceDiscovered;
            m_bluetoothLE.Adapter.DeviceConnected += OnDeviceConnected;
            m_bluetoothLE.Adapter.DeviceConnectionLost += OnDeviceConnectionLost;
            m_bluetoothLE.Adapter.DeviceDisconnected += OnDeviceDisconnected;
            m_bluetoothLE.Adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;

            MessagingCenter.Send(Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, CurrentState);

            // The first scan starts after the three-second delay, not at once.
            ScheduleConnectionAttempt();
        }

        ~BluetoothService() { Device.BeginInvokeOnMainThread(async () => { await Disconnect(); ResetConnectionCache(); }); }

        #endregion

        #region Private methods

        private void OnDeviceConnected(object sender, DeviceEventArgs e)
        {
            MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, CurrentState);

            // The subscription runs a second later, on the main thread, from the timer.
            ScheduleSubscriptionAttempt();
        }

        private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, CurrentState);

            // The cache is reset before rescheduling, so a stale characteristic keeps no handler
            // attached and subscribers receive a null input.
            ResetConnectionCache();
            ScheduleConnectionAttempt();
        }

        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, CurrentState);

            ResetConnectionCache();
            ScheduleConnectionAttempt();
        }

        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            if (null != e)
            {
                var device = e.Device;
                // The match ignores case here and in JumpMatDevice.
                if (null != device && !String.IsNullOrEmpty(device.Name) && device.Name.StartsWith(JUMP_MAT_DEVICE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        // Checked on the main thread because several discovery callbacks can queue
                        // up before the first connection finishes; a connection under way counts too.
                        if (!m_connecting && BLUETOOTH_STATE.JUMPMAT_CONNECTED != CurrentState)
                        {
                            m_connecting = true;
                            try
                            {
                                // Scanning is stopped first so no more discovery callbacks arrive
                                // while the connection is made.
                                await m_bluetoothLE.Adapter.StopScanningForDevicesAsync();
                                await m_bluetoothLE.Adapter.ConnectToDeviceAsync(device);
                            }
                            catch
                            {
                                // The error code takes the place of the state in this message, so
                                // subscribers see EXCEPTION_DEVICE_DISCOVERED rather than the
                                // adapter state.
                                MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_DEVICE_DISCOVERED);
                                // Scanning has stopped, so another attempt is scheduled.
                                ScheduleConnectionAttempt();
                            }
                            // Cleared on both paths, since the catch does not rethrow.
                            m_connecting = false;
                        }
                    });
                }
            }
        }

        private void OnJumpMatEvent(object sender, CharacteristicUpdatedEventArgs e)
        {
            var characteristic = e.Characteristic;
            if (null != characteristic)
            {
                // The value is decoded when the notification arrives, so each one keeps its own
                // value until the main thread publishes it.
                var input = new InputMessage(characteristic.Value);
                Device.BeginInvokeOnMainThread(() => { SetInput(input); });
            }
        }

        /// <summary>
        /// A scan that ran to its timeout found no device to connect to, so another is scheduled.
        /// </summary>
        void Adapter_ScanTimeoutElapsed(object sender, EventArgs e) { ScheduleConnectionAttempt(); }

        /// <summary>
        /// Publishes the freshly mapped state; it does not start or stop scanning.
        /// </summary>
        private void OnStateChanged(object sender, BluetoothStateChangedArgs e) { MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, CurrentState); }

        private IDevice JumpMatDevice
        {
            get
            {
                // First connected device whose name starts with the prefix. CurrentState,
                // DeviceName, Disconnect and the service lookups all read it fresh on each call.
                return m_bluetoothLE.Adapter.ConnectedDevices.FirstOrDefault(d => d.Name.ToString().StartsWith(JUMP_MAT_DEVICE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase));
            }
        }

        private bool HasJumpMatConnection { get { return null != JumpMatDevice; } }

        /// <summary>
        /// Unhooks the notification handler and publishes a null input; it does nothing to the
        /// characteristic when none is held.
        /// </summary>
        private void ResetConnectionCache()
        {
            if (null != m_inputCharacteristic)
            {
                m_inputCharacteristic.ValueUpdated -= OnJumpMatEvent;
                m_inputCharacteristic = null;
            }

            SetInput(null);
        }

        /// <summary>
        /// Returns null when no matching device is connected or the service query throws; the error
        /// is reported, not rethrown.
        /// </summary>
        private async Task<IEnumerable<IService>> GetServices()
        {
            IEnumerable<IService> services = null;

            var device = JumpMatDevice;
            if (null != device)
            {
                try
                {
                    services = await device.GetServicesAsync();
                }
                catch
                {
                    MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_GET_SERVICES);
                }
            }

            return services;
        }

        private async Task<IService> GetJumpMatService()
        {
            IService jump_mat_service = null;

            if (null != JumpMatDevice)
            {
                try
                {
                    var services = await GetServices();
                    // If GetServices returned null, FirstOrDefault throws and the catch reports
                    // this error too, so one failed query can publish two error states.
                    jump_mat_service = services.FirstOrDefault(s => s.Id.ToString().StartsWith(JUMP_MAT_SERVICE_GUID_PREFIX, StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_GET_JUMP_MAT_SERVICE);
                }
            }

            return jump_mat_service;
        }

        private async Task<bool> ScanForJumpMat()
        {
            var scan_started = false;

            // Already being connected counts as success, so the caller schedules no retry; a new
            // scan starts only when the adapter is plainly on.
            if (BLUETOOTH_STATE.JUMPMAT_CONNECTED == CurrentState)
            {
                scan_started = true;
            }
            else if (BLUETOOTH_STATE.ON == CurrentState)
            {
                try
                {
                    await m_bluetoothLE.Adapter.StartScanningForDevicesAsync();
                    scan_started = true;
                }
                catch
                {
                    MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_CONNECT);
                }
            }

            return scan_started;
        }

        private void SetInput(InputMessage message)
        {
            if (null == message)
            {
                m_input = null;
            }
            else
            {
                // The cached value is a separate copy of the message passed in; null is cached and
                // published as is, telling subscribers there is no current input.
                m_input = new InputMessage(message);
            }

            MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_INPUT_MESSAGING_CENTER_EVENT_MESSAGE, m_input);
        }

        private void ScheduleConnectionAttempt()
        {
            // The callback returns false, so each timer fires once; the retry loop continues only
            // through the explicit reschedules.
            Device.StartTimer(new System.TimeSpan(0, 0, SCHEDULE_CONNECTION_DELAY), () => {
                // A scan that could not start (Bluetooth off, or an error) ends in no scan timeout,
                // so the next attempt is scheduled here.
                Device.BeginInvokeOnMainThread(async () => { if (!await ScanForJumpMat()) { ScheduleConnectionAttempt(); } });

                return false;
            });
        }

        private void ScheduleSubscriptionAttempt()
        {
            Device.StartTimer(new System.TimeSpan(0, 0, SCHEDULE_SUBSCRIPTION_DELAY), () => {
                // When the subscription throws, the device is disconnected; if the adapter then
                // raises DeviceDisconnected, that handler resets the cache and rescans.
                Device.BeginInvokeOnMainThread(async () => { if (!await SubscribeToCharacteristics()) { await Disconnect(); } });

                return false;
            });
        }

        /// <summary>
        /// Returns false only when an exception escapes; a missing service or characteristic still
        /// returns true and leaves no input subscription.
        /// </summary>
        private async Task<bool> SubscribeToCharacteristics()
        {
            var subscribed = false;

            try
            {
                var jump_mat_service = await GetJumpMatService();

                m_inputCharacteristic = await GetCharacteristicFromServiceWithPrefix(jump_mat_service, JUMP_MAT_SERVICE_CHARACTERISTIC_EVENT_GUID_PREFIX);

                if (null != m_inputCharacteristic)
                {
                    // Removing before adding keeps exactly one handler attached if the same
                    // characteristic object is subscribed again.
                    m_inputCharacteristic.ValueUpdated -= OnJumpMatEvent;
                    m_inputCharacteristic.ValueUpdated += OnJumpMatEvent;
                    await m_inputCharacteristic.StartUpdatesAsync();
                }

                subscribed = true;
            }
            catch
            {
                MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_SUBSCRIBE);
            }

            return subscribed;
        }

        private async Task<bool> Disconnect()
        {
            var disconnected = false;

            try
            {
                // Returns false, without calling the adapter, unless a matching device is
                // connected.
                if (BLUETOOTH_STATE.JUMPMAT_CONNECTED == CurrentState)
                {
                    var jump_mat = JumpMatDevice;
                    if (null != jump_mat)
                    {
                        await m_bluetoothLE.Adapter.DisconnectDeviceAsync(jump_mat);
                        disconnected = true;
                    }
                }
            }
            catch
            {
                MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_DISCONNECT);
            }

            return disconnected;
        }

        /// <summary>
        /// Returns null for a null service, with no message, or when the lookup throws, with an
        /// error published.
        /// </summary>
        private async Task<ICharacteristic> GetCharacteristicFromServiceWithPrefix(IService service, string prefix)
        {
            ICharacteristic characteristic = null;

            if (null != service)
            {
                try
                {
                    var characteristics = await service.GetCharacteristicsAsync();
                    characteristic = characteristics.FirstOrDefault(c => c.Id.ToString().StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_GET_CHARACTERISTIC);
                }
            }

            return characteristic;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Maps the plugin's adapter state onto BLUETOOTH_STATE. On becomes JUMPMAT_CONNECTED when
        /// a connected device has the name prefix, and an unmatched state or a missing adapter
        /// gives UNKNOWN.
        /// </summary>
        public BLUETOOTH_STATE CurrentState
        {
            get
            {
                var bluetooth_state = BLUETOOTH_STATE.UNKNOWN;

                if (null != m_bluetoothLE)
                {
                    switch (m_bluetoothLE.State)
                    {
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.Unknown: { bluetooth_state = BLUETOOTH_STATE.UNKNOWN; } break;
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.Unavailable: { bluetooth_state = BLUETOOTH_STATE.NO_HARDWARE; } break;
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.Unauthorized: { bluetooth_state = BLUETOOTH_STATE.NOT_AUTHORISED; } break;
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.TurningOff: { bluetooth_state = BLUETOOTH_STATE.TURNING_OFF; } break;
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.Off: { bluetooth_state = BLUETOOTH_STATE.OFF; } break;
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.TurningOn: { bluetooth_state = BLUETOOTH_STATE.TURNING_ON; } break;
                        case Plugin.BLE.Abstractions.Contracts.BluetoothState.On: { bluetooth_state = HasJumpMatConnection ? BLUETOOTH_STATE.JUMPMAT_CONNECTED : BLUETOOTH_STATE.ON; } break;
                    }
                }

                return bluetooth_state;
            }
        }

        public LED_STATE CurrentLEDState
        {
            // Write-only and asynchronous: the setter returns at once and the lookup and write run
            // later on the main thread, so a failure shows up only as a published error state.
            set
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A CharacteristicReadException is ignored without any message; every other
                    // exception publishes EXCEPTION_WRITE_LED.
                    try
                    {
                        var jump_mat_service = await GetJumpMatService();
                        var led_characteristic = await GetCharacteristicFromServiceWithPrefix(jump_mat_service, JUMP_MAT_SERVICE_CHARACTERISTIC_GUID_LED_PREFIX);
                        if (null != led_characteristic)
                        {
                            // The enum is sent as a four-byte int in host byte order; for example,
                            // AMBER (2) becomes 02 00 00 00 on a little-endian host.
                            var led_state_output_value_array = BitConverter.GetBytes((int)value);

                            await led_characteristic.WriteAsync(led_state_output_value_array);
                        }
                    }
                    catch(Plugin.BLE.Abstractions.Exceptions.CharacteristicReadException)
                    {
                    }
                    catch(Exception)
                    {
                        MessagingCenter.Send((PrismApplication)Application.Current, BLUETOOTH_CONNECTION_MESSAGING_CENTER_EVENT_MESSAGE, BLUETOOTH_STATE.EXCEPTION_WRITE_LED);
                    }
                });
            }
        }

        /// <summary>
        /// The cached copy set by SetInput; null until an input arrives and after each reset.
        /// </summary>
        public InputMessage LastInputMessage { get { return m_input; } }

        /// <summary>
        /// Empty when no matching device is connected.
        /// </summary>
        public string DeviceName
        {
            get
            {
                string name = String.Empty;

                var jump_mat = JumpMatDevice;
                if (null != jump_mat)
                {
                    name = jump_mat.Name;
                }

                return name;
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries adapter states and, from EXCEPTION_CONNECT on, error codes sent on the connection
    /// channel. EXCEPTION_DEVICE_DISCOVERED is 15 and EXCEPTION_GET_CHARACTERISTIC is 16, so no
    /// member has value 14.
    /// </summary>
    public enum BLUETOOTH_STATE
    {
        UNKNOWN,
        NO_HARDWARE,
        NOT_AUTHORISED,
        TURNING_OFF,
        OFF,
        TURNING_ON,
        ON,
        JUMPMAT_CONNECTED,
        EXCEPTION_CONNECT,
        EXCEPTION_GET_SERVICES,
        EXCEPTION_GET_JUMP_MAT_SERVICE,
        EXCEPTION_SUBSCRIBE,
        EXCEPTION_WRITE_LED,
        EXCEPTION_DISCONNECT,
        EXCEPTION_DEVICE_DISCOVERED = 15,
        EXCEPTION_GET_CHARACTERISTIC
    }
}
