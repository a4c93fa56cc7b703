// Stand-in for Plugin.BLE's CrossBluetoothLE: the one Bluetooth LE adapter of the tablet.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }
}
