using Database = JumpMatTablet.Database;

namespace JumpMatTablet.Models
{
    /// <summary>
    /// Represents a type of jump mat (Single, Team, Unlimited). For UI data bindings.
    /// </summary>
    public class JumpMatType
    {
        /// <summary>
        /// Initialises a new instance of the JumpMatType class.
        /// </summary>
        /// <param name="name">Display name.</param>
        /// <param name="enum_value">Corresponding database JumpMatType column value.</param>
        /// <param name="user_limit">Set and non-modifiable user limit for the jump mat type.</param>
        public JumpMatType(string name, int enum_value, int user_limit)
        {
            // Values are fixed at construction; the private setters keep the type immutable for UI
            // binding.
            Name = name;
            EnumValue = enum_value;
            UserLimit = user_limit;
        }

        /// <summary>
        /// Gets the mat type name for display to the user in a UI.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the database JumpMatType column enum value.
        /// </summary>
        public int EnumValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the maximum number of users that can be associated with the jump mat.
        /// </summary>
        public int UserLimit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the jump mat types name.
        /// </summary>
        /// <returns>Jump mat types name.</returns>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
