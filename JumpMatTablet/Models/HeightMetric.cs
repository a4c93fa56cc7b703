/*
 * One height unit: a display name, a numeric key used for lookup and settings, a symbol, and
 * PerMillimetre, the number of these units in one millimetre, which both conversions use.
 */
using JumpMatTablet.Resx;

namespace JumpMatTablet.Models
{
    public class HeightMetric
    {
        public HeightMetric(string name, int enum_value, string symbol, double per_millimetre)
        {
            Name = name;
            EnumValue = enum_value;
            Symbol = symbol;
            PerMillimetre = per_millimetre;
        }

        public string Name { get; private set; }

        public int EnumValue { get; private set; }

        public string Symbol { get; private set; }

        public double PerMillimetre { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Divides by the factor. For centimetres (0.1), 5 cm becomes 5 / 0.1 = 50 mm. A zero
        /// factor gives infinity or NaN rather than an exception.
        /// </summary>
        public double ConvertToMillimetres(double quantity)
        {
            return quantity / PerMillimetre;
        }

        /// <summary>
        /// Multiplies by the factor. For centimetres, 50 mm becomes 50 × 0.1 = 5 cm.
        /// </summary>
        public double ConvertFromMillimetres(double millimetres)
        {
            return millimetres * PerMillimetre;
        }
    }
}
