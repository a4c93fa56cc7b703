/*
 * Fixed catalogue of the four jump types, keyed 1 to 4, each paired with the measurement flags it
 * displays. Lookups by an unknown key fall back to the first entry.
 */
using JumpMatTablet.Resx;
using System.Collections.Generic;
using System.Linq;

namespace JumpMatTablet.Models
{
    public class JumpTypeList
    {
        public const int JUMP_ONLY_ENUM_VALUE = 1;
        public const int REBOUND_JUMP_ENUM_VALUE = 2;
        public const int REPEAT_JUMP_ENUM_VALUE = 3;
        public const int DROP_JUMP_ENUM_VALUE = 4;

        /// <summary>
        /// Each attribute is a distinct power of two, so several can be combined with bitwise OR in
        /// one value.
        /// </summary>
        public const int JUMP_ATTRIBUTE_RIGHT_LEG_ONLY = 1;
        public const int JUMP_ATTRIBUTE_LEFT_LEG_ONLY = 2;
        public const int JUMP_ATTRIBUTE_NON_COUNTER_MOVEMENT = 4;

        private List<JumpType> m_jumpTypes;

        public JumpTypeList()
        {
            m_jumpTypes = new List<JumpType>();

            // The bitfields decide the displayed columns: a rebound jump shows only contact time,
            // and a drop jump shows contact time and RSI.
            m_jumpTypes.Add(new JumpType(AppResources.JumpTypeJumpOnlyName, JUMP_ONLY_ENUM_VALUE, FormattedJumpData.BITFIELD_FLIGHT_TIME | FormattedJumpData.BITFIELD_HEIGHT));
            m_jumpTypes.Add(new JumpType(AppResources.JumpTypeReboundJumpName, REBOUND_JUMP_ENUM_VALUE, FormattedJumpData.BITFIELD_CONTACT_TIME));
            m_jumpTypes.Add(new JumpType(AppResources.JumpTypeRepeatjumpName, REPEAT_JUMP_ENUM_VALUE, FormattedJumpData.BITFIELD_FLIGHT_TIME | FormattedJumpData.BITFIELD_CONTACT_TIME | FormattedJumpData.BITFIELD_HEIGHT | FormattedJumpData.BITFIELD_RSI));
            m_jumpTypes.Add(new JumpType(AppResources.JumpTypeDropJumpName, DROP_JUMP_ENUM_VALUE, FormattedJumpData.BITFIELD_CONTACT_TIME | FormattedJumpData.BITFIELD_RSI));
        }

        public IEnumerable<JumpType> Types
        {
            get
            {
                return m_jumpTypes;
            }
        }
        public JumpType GetJumpTypeByValue(int value)
        {
            // The list is never empty, so an unknown key such as 0 resolves to the jump-only type
            // and never throws.
            var type = m_jumpTypes.FirstOrDefault(w => w.EnumValue == value) ?? m_jumpTypes.First();
            return type;
        }
    }
}
