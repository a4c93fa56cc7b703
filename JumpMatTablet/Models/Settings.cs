/*
 * Typed application settings stored as name/value pairs through a database service. Each getter
 * reads the stored value on every access and returns a built-in default when no service was given
 * or the read reports failure. Each setter writes straight through. Nothing is cached, and without
 * a service, written values are dropped.
 */
using JumpMatTablet.Database.Services;

namespace JumpMatTablet.Models
{
    public class Settings
    {
        #region Constants

        private const int DEFAULT_SELECTED_WEIGHT_METRIC_VALUE = 1;
        /// <summary>
        /// Key 1 is millimetres in HeightMetricList and kilograms in WeightMetricList, so these
        /// defaults select those units.
        /// </summary>
        private const int DEFAULT_SELECTED_HEIGHT_METRIC_VALUE = 1;
        /// <summary>
        /// This value is returned until a drop-jump height has been stored.
        /// </summary>
        private const double DEFAULT_DROP_JUMP_HEIGHT_VALUE = 300.0;

        #endregion Constants

        #region Instance Variables

        private IDatabaseService m_service;

        #endregion Instance Variables

        #region Constructors

        public Settings(IDatabaseService database_service)
        {
            m_service = database_service;
        }

        #endregion Constructors
        public int SelectedHeightMetricValue
        {
            get
            {
                var metric_value = DEFAULT_SELECTED_HEIGHT_METRIC_VALUE;

                if (HasDatabaseService)
                {
                    var value = 0;
                    // The key must match the one the setter writes, or stored values are never
                    // found and the default is returned.
                    if (m_service.ReadNameValuePair("SelectedHeightMetricValue", ref value))
                    {
                        metric_value = value;
                    }
                }

                return metric_value;
            }
            set
            {
                // With no service the assignment is silently ignored, and the getter keeps
                // returning the default.
                if (HasDatabaseService)
                {
                    m_service.CreateOrUpdateNameValuePair("SelectedHeightMetricValue", value);
                }
            }
        }

        public int SelectedWeightMetricValue
        {
            get
            {
                var metric_value = DEFAULT_SELECTED_WEIGHT_METRIC_VALUE;

                if (HasDatabaseService)
                {
                    var value = 0;
                    if (m_service.ReadNameValuePair("SelectedWeightMetricValue", ref value))
                    {
                        metric_value = value;
                    }
                }

                return metric_value;
            }
            set
            {
                if (HasDatabaseService)
                {
                    m_service.CreateOrUpdateNameValuePair("SelectedWeightMetricValue", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the last entered drop jump.
        /// </summary>
        /// <value>The height of the drop jump.</value>
        public double DropJumpHeight
        {
            get
            {
                var jump_height = DEFAULT_DROP_JUMP_HEIGHT_VALUE;

                if (HasDatabaseService)
                {
                    var value = 0.0;
                    if (m_service.ReadNameValuePair("DropJumpHeight", ref value))
                    {
                        jump_height = value;
                    }
                }

                return jump_height;
            }
            set
            {
                if (HasDatabaseService)
                {
                    m_service.CreateOrUpdateNameValuePair("DropJumpHeight", value);
                }
            }
        }
        /// <summary>
        /// A null service is allowed, and every property then falls back to its default and ignores
        /// writes.
        /// </summary>
        private bool HasDatabaseService
        {
            get
            {
                return null != m_service;
            }
        }
    }
}
