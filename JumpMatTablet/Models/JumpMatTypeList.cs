using Database = JumpMatTablet.Database;

namespace JumpMatTablet.Models
{
    /// <summary>
    /// Obtains a list of jump mat type choices for UI data binding.
    /// </summary>
    public class JumpMatTypeList
    {
        /// <summary>
        /// These must match the values stored in the database JumpMatType column.
        /// </summary>
        public const int SINGLE_ENUM_VALUE = 1;
        public const int TEAM_ENUM_VALUE = 2;
        public const int UNLIMITED_ENUM_VALUE = 3;

        private System.Collections.Generic.List<JumpMatType> m_jumpMatTypes;

        /// <summary>
        /// Initialises a new instance of the JumpMatTypeList class.
        /// </summary>
        public JumpMatTypeList()
        {
            m_jumpMatTypes = new System.Collections.Generic.List<JumpMatType>();

            m_jumpMatTypes.Add(new JumpMatType(Resx.AppResources.JumpMatTypeSingleLabel, SINGLE_ENUM_VALUE, 1));
            // The team edition is capped at 40 users and unlimited uses int.MaxValue, so limit
            // checks need no special case.
            m_jumpMatTypes.Add(new JumpMatType(Resx.AppResources.JumpMatTypeTeamLabel, TEAM_ENUM_VALUE, 40));
            m_jumpMatTypes.Add(new JumpMatType(Resx.AppResources.JumpMatTypeUnlimitedLabel, UNLIMITED_ENUM_VALUE, int.MaxValue));
        }

        /// <summary>
        /// Gets an iterator to the list of jump mat types.
        /// </summary>
        public System.Collections.Generic.IEnumerable<JumpMatType> Types
        {
            get
            {
                return m_jumpMatTypes;
            }
        }

        /// <summary>
        /// Gets a jump mat type from a given value.
        /// </summary>
        /// <param name="value">Enum value to find matching jump mat type for.</param>
        /// <returns>Corresponding jump mat type or the first one in the list if the enum value is invalid.</returns>
        public JumpMatType GetJumpMatTypeByValue(int value)
        {
            JumpMatType type = System.Linq.Enumerable.FirstOrDefault(m_jumpMatTypes, w => w.EnumValue == value);
            // Unknown values fall back to the first entry (Single, the most restrictive limit);
            // First cannot throw because the list is never empty.
            if (type == null) type = System.Linq.Enumerable.First(m_jumpMatTypes);
            return type;
        }
    }
}
