using Database =  JumpMatTablet.Database;
using Utilities =  JumpMatTablet.Utilities;

namespace JumpMatTablet.Models
{
    /// <summary>
    /// Retrieves all the formatted data values from a test ready for display to the user.
    /// </summary>
    public class FormattedTest
    {
        private Database.Models.Test m_data;
        private HeightMetric m_heightMetric;
        private WeightMetric m_weightMetric;
        private JumpType m_jumpType;

        /// <summary>
        /// Initialises a new instance of the FormattedTest class.
        /// </summary>
        /// <param name="data">Test data to format.</param>
        /// <param name="height_metric">Current metric to use for displaying heights.</param>
        /// <param name="weight_metric">Current metric to use for displaying weights.</param>
        public FormattedTest(Database.Models.Test data, HeightMetric height_metric, WeightMetric weight_metric)
        {
            m_data = data;
            m_heightMetric = height_metric;
            m_weightMetric = weight_metric;

            // The jump type is looked up once here, so m_data must not be null when this class is
            // constructed.
            JumpTypeList list = new JumpTypeList();
            m_jumpType = list.GetJumpTypeByValue(m_data.Type);
        }

        /// <summary>
        /// Gets the attribute leg as a localised string.
        /// </summary>
        public string AttributeLeg
        {
            get
            {
                string attr = string.Empty;
                if (this.HasData)
                {
                    // Bit 1 (right) is tested before bit 2 (left), so if both bits are set the leg
                    // reads as right; if neither is set it reads as both.
                    if ((this.Data.Attributes & JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY) == JumpTypeList.JUMP_ATTRIBUTE_RIGHT_LEG_ONLY)
                    {
                        attr = Resx.AppResources.FormattedJumpAttributeLegSingleRight;
                    }
                    else if ((this.Data.Attributes & JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY) == JumpTypeList.JUMP_ATTRIBUTE_LEFT_LEG_ONLY)
                    {
                        attr = Resx.AppResources.FormattedJumpAttributeLegSingleLeft;
                    }
                    else
                    {
                        attr = Resx.AppResources.FormattedJumpAttributeLegBoth;
                    }
                }
                return attr;
            }
        }

        /// <summary>
        /// Gets the attribute movement as a localised string.
        /// </summary>
        public string AttributeMovement
        {
            get
            {
                string attr = string.Empty;
                if (this.HasData)
                {
                    // Bit 4 set means a non-counter-movement jump; when it is clear, a counter
                    // movement is assumed.
                    if ((this.Data.Attributes & JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT) == JumpTypeList.JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT)
                    {
                        attr = Resx.AppResources.FormattedJumpAttributeNonCounterMovement;
                    }
                    else
                    {
                        attr = Resx.AppResources.FormattedJumpAttributeCounterMovement;
                    }
                }
                return attr;
            }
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
        /// Gets the raw unformatted test data.
        /// </summary>
        public Database.Models.Test Data
        {
            get
            {
                return m_data;
            }
        }

        /// <summary>
        /// Gets whether or not the test has an associated height value.
        /// </summary>
        public bool HasHeight
        {
            get
            {
                // Must be positive and not almost zero, so tiny rounding leftovers above zero
                // still count as no height.
                return m_data.Height > 0.0 && !Utilities.DoubleExtension.AlmostEqualTo(m_data.Height, 0.0);
            }
        }

        /// <summary>
        /// Gets the height as a string in localised units.
        /// </summary>
        public string Height
        {
            get
            {
                string height = string.Empty;
                if (m_heightMetric != null)
                {
                    // Unlike FormattedJumpData, Height here is passed straight to the millimetre
                    // conversion with no scaling.
                    height = string.Format("{0:F2}{1}", m_heightMetric.ConvertFromMillimetres(m_data.Height), m_heightMetric.Symbol);
                }
                else
                {
                    // Without a metric the raw value is printed with default formatting, not two
                    // decimals.
                    height = string.Format("{0}mm", m_data.Height);
                }
                return height;
            }
        }

        /// <summary>
        /// Gets the received date and time.
        /// </summary>
        public string Received
        {
            get
            {
                return m_data.Received.ToString(Resx.AppResources.GeneralDateTimeFormat);
            }
        }

        /// <summary>
        /// Gets the jump type as a localised string.
        /// </summary>
        public string Type
        {
            get
            {
                string jump_type = string.Empty;
                if (m_jumpType != null)
                {
                    jump_type = m_jumpType.Name;
                }
                return jump_type;
            }
        }

        /// <summary>
        /// Gets the weight as a string in localised units.
        /// </summary>
        public string Weight
        {
            get
            {
                string weight = string.Empty;
                if (m_weightMetric != null)
                {
                    // Weight is stored in grams; without a metric it is shown in kilograms.
                    weight = string.Format("{0:F2}{1}", m_weightMetric.ConvertFromGrams(m_data.Weight), m_weightMetric.Symbol);
                }
                else
                {
                    weight = string.Format("{0:F2}kg", m_data.Weight / 1000.0);
                }
                return weight;
            }
        }

        /// <summary>
        /// Gets the weight as a string without a unit suffix.
        /// </summary>
        public string WeightWithoutUnits
        {
            get
            {
                return string.Format("{0:F2}", m_weightMetric != null ? m_weightMetric.ConvertFromGrams(m_data.Weight) : m_data.Weight / 1000.0);
            }
        }

        /// <summary>
        /// Gets the test as a localised string with jump type and received date and time.
        /// </summary>
        /// <returns>Test as a localised string with jump type and received date and time.</returns>
        public override string ToString()
        {
            // Type is empty when the stored type value matched no known jump type, which leaves a
            // leading space in the result.
            return string.Format("{0} {1}", this.Type, this.Received);
        }
    }
}
