using System.Linq;

namespace JumpMatTablet.Utilities
{
    public static class PinUtilities
    {
        public const int PIN_LENGTH = 4;

        /// <summary>
        /// A PIN is four digits, one for each segment of the PIN input.
        /// </summary>
        public static bool IsValidPin(string pin)
        {
            return null != pin && PIN_LENGTH == pin.Length && pin.All(c => c >= '0' && c <= '9');
        }
    }
}
