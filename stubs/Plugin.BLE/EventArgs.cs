// Stand-in for Plugin.BLE's event arguments.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public DeviceErrorEventArgs(IDevice device) : base(device)
        {
        }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }

    /// <summary>
    /// Plugin.BLE's arguments carry the old and new state; these carry none.
    /// </summary>
    public class BluetoothStateChangedArgs : System.EventArgs
    {
    }
}
