/*
 * Fixed catalogue of two weight units, kilograms keyed 1 and pounds keyed 2. Lookups by an unknown
 * key fall back to kilograms.
 */
using JumpMatTablet.Resx;
using System.Collections.Generic;
using System.Linq;

namespace JumpMatTablet.Models
{
    public class WeightMetricList
    {
        private List<WeightMetric> m_weightMetrics;

        public WeightMetricList()
        {
            m_weightMetrics = new List<WeightMetric>();

            // Names and symbols here are literal strings, unlike the height units, which come from
            // resources.
            m_weightMetrics.Add(new WeightMetric("Kilograms", 1, "Kg", 0.001));
            m_weightMetrics.Add(new WeightMetric("Pounds", 2, "lbs", 0.00220462));
        }

        public IEnumerable<WeightMetric> Metrics
        {
            get
            {
                return m_weightMetrics;
            }
        }

        public WeightMetric GetWeightMetricByValue(int value)
        {
            // The list always has two entries, so an unknown key resolves to kilograms without
            // throwing.
            var metric = m_weightMetrics.FirstOrDefault(w => w.EnumValue == value) ?? m_weightMetrics.First();
            return metric;
        }
    }
}
