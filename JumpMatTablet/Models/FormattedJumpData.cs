namespace JumpMatTablet.Models
{
    /// <summary>
    /// Retrieves all the formatted data values from a jump ready for display to the user.
    /// </summary>
    public class FormattedJumpData
    {
        /// <summary>
        /// One bit per value of a jump, so a set of values to show can be held in a single uint;
        /// the bits run from 0 to 7 and must stay distinct.
        /// </summary>
        public const uint BITFIELD_WEIGHT = (1 << 0);
        public const uint BITFIELD_FLIGHT_TIME = (1 << 1);
        public const uint BITFIELD_CONTACT_TIME = (1 << 2);
        public const uint BITFIELD_HEIGHT = (1 << 3);
        public const uint BITFIELD_RSI = (1 << 4);
        public const uint BITFIELD_VELOCITY = (1 << 5);
        public const uint BITFIELD_POWER = (1 << 6);
        public const uint BITFIELD_ENERGY = (1 << 7);

        /// <summary>
        /// May be null, which HasData reports; the value getters below dereference it without
        /// checking, so callers should test HasData first.
        /// </summary>
        private JumpData m_data;
        private HeightMetric m_heightMetric;
        private WeightMetric m_weightMetric;

        /// <summary>
        /// Initialises a new instance of the FormattedJumpData class.
        /// </summary>
        /// <param name="data">Jump data to format.</param>
        /// <param name="height_metric">Current metric to use for displaying heights.</param>
        /// <param name="weight_metric">Current metric to use for displaying weights.</param>
        public FormattedJumpData(JumpData data, HeightMetric height_metric, WeightMetric weight_metric)
        {
            m_data = data;
            m_heightMetric = height_metric;
            m_weightMetric = weight_metric;
        }

        /// <summary>
        /// Gets whether or not data is available.
        /// </summary>
        public bool HasData
        {
            get
            {
                return m_data != null;
            }
        }

        /// <summary>
        /// Gets the raw unformatted jump data.
        /// </summary>
        public JumpData Data
        {
            get
            {
                return m_data;
            }
        }

        /// <summary>
        /// Gets the weight value for the current units.
        /// </summary>
        public double GetWeight
        {
            get
            {
                // With no weight metric the stored grams are returned in kilograms, as Weight
                // labels them.
                double converted = 0.0;
                if (m_weightMetric != null)
                {
                    converted = m_weightMetric.ConvertFromGrams(m_data.Weight);
                }
                else
                {
                    converted = m_data.Weight / 1000.0;
                }
                return converted;
            }
        }

        /// <summary>
        /// Gets the jumpers weight.
        /// </summary>
        public string Weight
        {
            get
            {
                string value = string.Empty;
                if (m_weightMetric != null)
                {
                    // Two decimal places with the metric's own symbol appended directly, with no
                    // space between.
                    value = string.Format("{0:F2}{1}", this.GetWeight, m_weightMetric.Symbol);
                }
                else
                {
                    value = string.Format("{0:F2}kg", this.GetWeight);
                }
                return value;
            }
        }
        
        /// <summary>
        /// Gets the flight time as a string.
        /// </summary>
        public string FlightTime
        {
            get
            {
                return m_data.FlightTime.ToString();
            }
        }

        /// <summary>
        /// Gets the flight time as a string with a unit suffix of ms.
        /// </summary>
        public string FlightTimeWithUnits
        {
            get
            {
                return string.Format("{0}{1}", this.FlightTime, Resx.AppResources.UnitsMilliseconds);
            }
        }
        
        /// <summary>
        /// Gets whether or not the jumper has a normal contact time.
        /// </summary>
        public bool HasContactTime
        {
            get
            {
                // Also false when there is no data, so a view bound to this can hide contact time
                // without touching m_data.
                return this.HasData && m_data.HasContactTime;
            }
        }
        
        /// <summary>
        /// Gets the jumpers contact time.
        /// </summary>
        public string ContactTime
        {
            get
            {
                string value = string.Empty;
                // Without a contact time this yields an empty string, so ContactTimeWithUnits then
                // shows only the unit suffix.
                if (m_data.HasContactTime) value = m_data.ContactTime.ToString();
                return value;
            }
        }

        /// <summary>
        /// Gets the contact time in milliseconds.
        /// </summary>
        public string ContactTimeWithUnits
        {
            get
            {
                return string.Format("{0}{1}", this.ContactTime, Resx.AppResources.UnitsMilliseconds);
            }
        }
        
        /// <summary>
        /// Gets the height value for the current units.
        /// </summary>
        public double GetHeight
        {
            get
            {
                // Without a height metric the raw HeightJumped value is returned and labelled with
                // the metres resource by HeightJumpedWithUnits.
                double converted = m_data.HeightJumped;
                if (m_heightMetric != null)
                {
                    // HeightJumped is scaled by 1000 before conversion, so a value of 0.35 becomes
                    // 350 millimetres and then the selected unit.
                    double mm = m_data.HeightJumped * 1000.0;
                    converted = m_heightMetric.ConvertFromMillimetres(mm);
                }
                return converted;
            }
        }

        /// <summary>
        /// Gets the jumpers height.
        /// </summary>
        public string HeightJumped
        {
            get
            {
                return string.Format("{0:F2}", this.GetHeight);
            }
        }

        /// <summary>
        /// Gets the jumpers height jumped with a unit suffix.
        /// </summary>
        public string HeightJumpedWithUnits
        {
            get
            {
                string units = Resx.AppResources.UnitsMetres;
                if (m_heightMetric != null)
                {
                    units = m_heightMetric.Symbol;
                }

                return string.Format("{0}{1}", this.HeightJumped, units);
            }
        }

        /// <summary>
        /// Gets whether or not the jumper has a normal contact time and thus has a reactive strength index.
        /// </summary>
        public bool HasReactiveStrengthIndex
        {
            get
            {
                // Same test as HasContactTime, because the reactive strength index is shown only
                // when a contact time exists.
                return this.HasData && m_data.HasContactTime;
            }
        }

        /// <summary>
        /// Gets the jumpers reactive strength index.
        /// </summary>
        public string ReactiveStrengthIndex
        {
            get
            {
                string value = string.Empty;
                if (m_data.HasContactTime) value = string.Format("{0:F2}", m_data.ReactiveStrengthIndex);
                return value;
            }
        }

        /// <summary>
        /// Gets the take off velocity value for the current units.
        /// </summary>
        public double GetTakeOffVelocity
        {
            get
            {
                double converted = m_data.TakeOffVelocity;
                if (m_heightMetric != null)
                {
                    // Velocity takes the same 1000x scaling and height metric as height, so 2.5
                    // becomes 2500 before conversion and is labelled as that length unit per
                    // second.
                    double mm = m_data.TakeOffVelocity * 1000.0;
                    converted = m_heightMetric.ConvertFromMillimetres(mm);
                }
                return converted;
            }
        }

        /// <summary>
        /// Gets the jumpers take off velocity.
        /// </summary>
        public string TakeOffVelocity
        {
            get
            {
                return string.Format("{0:F2}", this.GetTakeOffVelocity);
            }
        }

        /// <summary>
        /// Gets the jumpers take off velocity with a unit suffix.
        /// </summary>
        public string TakeOffVelocityWithUnits
        {
            get
            {
                string units = Resx.AppResources.UnitsMetres;
                if (m_heightMetric != null)
                {
                    units = m_heightMetric.Symbol;
                }

                return string.Format("{0}{1}{2}", this.TakeOffVelocity, units, Resx.AppResources.UnitsPerSecondSuffix);
            }
        }

        /// <summary>
        /// Gets the jumpers power.
        /// </summary>
        public string Power
        {
            get
            {
                return string.Format("{0:F2}", m_data.Power);
            }
        }

        /// <summary>
        /// Gets the jumpers power with a unit suffix.
        /// </summary>
        public string PowerWithUnits
        {
            get
            {
                return string.Format("{0}{1}", this.Power, Resx.AppResources.UnitsWatts);
            }
        }

        /// <summary>
        /// Gets the jumpers energy.
        /// </summary>
        public string Energy
        {
            get
            {
                return string.Format("{0:F2}", m_data.Energy);
            }
        }

        /// <summary>
        /// Gets the jumpers energy with a unit suffix.
        /// </summary>
        public string EnergyWithUnits
        {
            get
            {
                return string.Format("{0}{1}", this.Energy, Resx.AppResources.UnitsJoules);
            }
        }
    }
}
