/*
 * One weight unit: a display name, a lookup key, a symbol, and PerGram, the number of these units
 * in one gram, which both conversions use.
 */
using JumpMatTablet.Resx;

namespace JumpMatTablet.Models
{
    public class WeightMetric
    {
        public WeightMetric(string name, int enum_value, string symbol, double per_gram)
        {
            Name = name;
            EnumValue = enum_value;
            Symbol = symbol;
            PerGram = per_gram;
        }

        public string Name { get; private set; }

        public int EnumValue { get; private set; }

        public string Symbol { get; private set; }

        public double PerGram { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public double ConvertToGrams(double quantity)
        {
            // Divides by the factor. For kilograms (0.001), 70 kg becomes 70 / 0.001 = 70000 g.
            return quantity / PerGram;
        }

        public double ConvertFromGrams(double grams)
        {
            // Multiplies by the factor. For pounds, 70000 g × 0.00220462 ≈ 154.3 lbs.
            return grams * PerGram;
        }
    }
}
