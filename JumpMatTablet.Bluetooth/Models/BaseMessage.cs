/*
 * Base for messages decoded from the device: it records whether decoding succeeded and the local
 * time the object was created, and gives subclasses a byte-reversing helper to decode with.
 */
using System;
using System.Linq;

namespace JumpMatTablet.Bluetooth.Models
{
    public abstract class BaseMessage
    {
        #region Constants

        protected const string DATETIME_FORMAT = "dd/MM/yy HH:mm:ss.fff";

        #endregion

        #region Protected constructors

        protected BaseMessage()
        {
            IsValid = false;
            Received = DateTime.Now;
        }

        /// <summary>
        /// A null source gives the same defaults as the parameterless constructor.
        /// </summary>
        protected BaseMessage(BaseMessage base_message)
        {
            if (null != base_message)
            {
                IsValid = base_message.IsValid;
                Received = base_message.Received;
            }
            else
            {
                IsValid = false;
                Received = DateTime.Now;
            }
        }

        #endregion

        #region Public properties

        public bool IsValid { get; protected set; }
        public DateTime Received { get; private set; }

        #endregion

        #region Protecteded methods

        /// <summary>
        /// Returns a reversed copy and leaves the caller's array unchanged; for 13 bytes, result[0]
        /// is message[12] and result[12] is message[0].
        /// </summary>
        protected byte[] ProcessMessage(byte[] message)
        {
            byte[] new_message = message.ToArray();
            Array.Reverse(new_message);
            return new_message;
        }

        #endregion
    }
}
