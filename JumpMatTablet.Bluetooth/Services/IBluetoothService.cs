/*
 * Contract for the Bluetooth service. LED_STATE values are bit flags, one per colour, and ALL (7)
 * combines GREEN, AMBER and RED.
 */
using JumpMatTablet.Bluetooth.Models;

namespace JumpMatTablet.Bluetooth.Services
{
    public interface IBluetoothService
    {
        BLUETOOTH_STATE CurrentState { get; }
        LED_STATE CurrentLEDState { set; }
        InputMessage LastInputMessage { get; }
        string DeviceName { get; }
    }

    public enum LED_STATE
    {
        OFF = 0,
        GREEN = 1,
        AMBER = 2,
        RED = 4,
        ALL = 7
    }
}
