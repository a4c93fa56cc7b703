using System;
using Xamarin.Forms;

namespace JumpMatTablet.Utilities
{
    /// <summary>
    /// String forms of values shown or compared by the views.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Gives the colour as "#AARRGGBB", the form that Color.FromHex reads back.
        /// </summary>
        public static string GetHexString(this Color colour)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(colour.A), ToByte(colour.R), ToByte(colour.G), ToByte(colour.B));
        }

        private static int ToByte(double component)
        {
            return (int)Math.Round(Math.Max(0.0, Math.Min(1.0, component)) * 255.0);
        }
    }
}
