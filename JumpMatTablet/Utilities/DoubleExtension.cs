using System;

namespace JumpMatTablet.Utilities
{
    public static class DoubleExtension
    {
        private const double EPSILON = 0.000001;

        /// <summary>
        /// Whether two values differ by no more than rounding leftovers.
        /// </summary>
        public static bool AlmostEqualTo(this double value1, double value2)
        {
            return Math.Abs(value1 - value2) < EPSILON;
        }
    }
}
