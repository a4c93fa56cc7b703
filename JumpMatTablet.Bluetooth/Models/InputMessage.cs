/*
 * Decodes a 13-byte notification value into a press state, an id, a timestamp and a time
 * difference, and lets the service copy a message when it caches the last input. Any other length,
 * or null, leaves every field zero or false and IsValid false.
 */
using System;

namespace JumpMatTablet.Bluetooth.Models
{
    public class InputMessage : BaseMessage
    {
        #region Constants

        private const int MESSAGE_BYTE_ARRAY_SIZE = 13;

        private const byte MESSAGE_BYTE_ACTIVE = 0x01;
        private const byte MESSAGE_BYTE_INACTIVE = 0x02;

        #endregion

        #region Public constructors

        public InputMessage(byte[] message)
        {
            Active = false;
            Id = 0;
            TimeDifference = 0;
            Timestamp = 0;

            if (null != message && MESSAGE_BYTE_ARRAY_SIZE == message.Length)
            {
                // After reversal, processed bytes 0-3, 4-7 and 8-11 come from original bytes 12-9,
                // 8-5 and 4-1. On a little-endian host each field is therefore read big-endian
                // from the original, and the state byte is original byte 0.
                var processedMessage = ProcessMessage(message);

                TimeDifference = BitConverter.ToUInt32(processedMessage, 0);
                Id = BitConverter.ToUInt32(processedMessage, 4);
                Timestamp = BitConverter.ToUInt32(processedMessage, 8);

                // A state byte other than 0x01 or 0x02 leaves Active false but still marks the
                // message valid.
                switch (processedMessage[12])
                {
                    case MESSAGE_BYTE_ACTIVE: { Active = true; } break;
                    case MESSAGE_BYTE_INACTIVE: { Active = false; } break;
                }

                IsValid = true;
            }
        }

        public InputMessage(InputMessage event_message) : base(event_message)
        {
            if (null != event_message)
            {
                Active = event_message.Active;
                Id = event_message.Id;
                TimeDifference = event_message.TimeDifference;
                Timestamp = event_message.Timestamp;
            }
            else
            {
                Active = false;
                Id = 0;
                TimeDifference = 0;
                Timestamp = 0;
            }
        }

        #endregion

        #region Overrides

        public override string ToString() { return String.Format("Received: {0} State: {1} Id: {2} Timestamp: {3} Time Difference: {4}", Received.ToString(DATETIME_FORMAT), Active ? "Active" : "Inactive", Id, Timestamp, TimeDifference); }

        #endregion

        #region Public properties

        public bool Active { get; private set; }
        /// <summary>
        /// These hold unsigned 32-bit values or zero, so they are never negative.
        /// </summary>
        public long Id { get; private set; }
        public long TimeDifference { get; private set; }
        public long Timestamp { get; private set; }

        #endregion
    }
}
