/*
 * Converts between DateTime, milliseconds and seconds through TimeSpan and tick counts.
 */
using System;

namespace JumpMatTablet.Utilities
{
    public static class TimeUtilities
    {
        #region Public methods

        /// <summary>
        /// Ticks counted from the start of the DateTime range are divided by 10,000 per
        /// millisecond; integer division truncates, so sub-millisecond parts are dropped.
        /// </summary>
        public static long DateTimeToMilliseconds(DateTime datetime) { return (datetime.Ticks / TimeSpan.TicksPerMillisecond); }

        public static long DateTimeNowMilliseconds { get { return DateTimeToMilliseconds(System.DateTime.Now); } }

        public static double MillisecondsToSeconds(long milliseconds) { return TimeSpan.FromMilliseconds(milliseconds).TotalSeconds; }

        public static double SecondsToMilliseconds(double seconds) { return TimeSpan.FromSeconds(seconds).TotalMilliseconds; }

        #endregion
    }
}
