// Stand-in for the jump mat itself: its services, and the notifications it sends when stepped on or off.
using System;
using System.Linq;
using Plugin.BLE.Abstractions;

namespace Plugin.BLE
{
    public static class JumpMat
    {
        private const int NOTIFICATION_SIZE = 13;
        private const byte STATE_ON_MAT = 0x01;
        private const byte STATE_OFF_MAT = 0x02;

        internal static readonly Characteristic EventCharacteristic = new Characteristic(new Guid("0000f001-0000-1000-8000-00805f9b34fb"), true, false);
        internal static readonly Characteristic LedCharacteristic = new Characteristic(new Guid("0000f003-0000-1000-8000-00805f9b34fb"), false, true);
        internal static readonly Characteristic SoundCharacteristic = new Characteristic(new Guid("0000f004-0000-1000-8000-00805f9b34fb"), false, true);

        internal static readonly Device Device = new Device("JM_1234",
            new Service(new Guid("0000dead-0000-1000-8000-00805f9b34fb"), EventCharacteristic, LedCharacteristic, SoundCharacteristic));

        private static uint s_lastId;

        static JumpMat()
        {
            LedCharacteristic.Written += data => LedWritten?.Invoke(data);
        }

        /// <summary>
        /// Raised with the bytes of each write to the LED characteristic.
        /// </summary>
        public static event Action<byte[]> LedWritten;

        public static string Name { get { return Device.Name; } }

        /// <summary>
        /// Sends one event notification: on or off the mat, the mat's clock in ms and the ms since
        /// the previous change. Returns false, sending nothing, unless the mat is connected and its
        /// event notifications are on.
        /// </summary>
        public static bool Notify(bool onMat, uint timestamp, uint timeDifference)
        {
            if (!EventCharacteristic.IsUpdating || !CrossBluetoothLE.Current.Adapter.ConnectedDevices.Contains(Device))
            {
                return false;
            }

            s_lastId++;

            // The state byte comes first, then timestamp, id and time difference, each most
            // significant byte first.
            var message = new byte[NOTIFICATION_SIZE];
            message[0] = onMat ? STATE_ON_MAT : STATE_OFF_MAT;
            WriteUInt32(message, 1, timestamp);
            WriteUInt32(message, 5, s_lastId);
            WriteUInt32(message, 9, timeDifference);

            EventCharacteristic.Update(message);
            return true;
        }

        private static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
