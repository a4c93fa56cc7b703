/*
 * Fixed catalogue of the four height units, keyed 1 to 4, built in the constructor and never
 * changed. Lookups by an unknown key fall back to the first entry, millimetres.
 */
using JumpMatTablet.Resx;
using System.Collections.Generic;
using System.Linq;

namespace JumpMatTablet.Models
{
    public class HeightMetricList
    {
        private List<HeightMetric> m_heightMetrics;

        public HeightMetricList()
        {
            m_heightMetrics = new List<HeightMetric>();

            // Each factor is units per millimetre: 1.0 for millimetres, 0.1 for centimetres, 0.001
            // for metres and 0.0393701 for inches.
            m_heightMetrics.Add(new HeightMetric(AppResources.UnitsMillimetresName, 1, AppResources.UnitsMillimetres, 1.0));
            m_heightMetrics.Add(new HeightMetric(AppResources.UnitsCentimetresName, 2, AppResources.UnitsCentimetres, 0.1));
            m_heightMetrics.Add(new HeightMetric(AppResources.UnitsMetresName, 3, AppResources.UnitsMetres, 0.001));
            m_heightMetrics.Add(new HeightMetric(AppResources.UnitsInchesName, 4, AppResources.UnitsInches, 0.0393701));
        }

        public IEnumerable<HeightMetric> Metrics
        {
            get
            {
                return m_heightMetrics;
            }
        }

        public HeightMetric GetHeightMetricByValue(int value)
        {
            // The list always has four entries, so First cannot fail. A stored key such as 7
            // resolves to millimetres, which is also the key Settings returns by default.
            var metric = m_heightMetrics.FirstOrDefault(w => w.EnumValue == value) ?? m_heightMetrics.First();
            return metric;
        }
    }
}
