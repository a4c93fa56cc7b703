using JumpMatTablet.Resx;

namespace JumpMatTablet.Models
{
    /// <summary>
    /// A named jump kind with a numeric key and a bitfield of FormattedJumpData measurement flags,
    /// which JumpQuickResult uses to choose which measurements each row shows.
    /// </summary>
    public class JumpType
    {
        public JumpType(string name, int enum_value, uint data_bitfield)
        {
            Name = name;
            EnumValue = enum_value;
            DataBitfield = data_bitfield;
        }

        public string Name { get; private set; }

        public int EnumValue { get; private set; }

        public uint DataBitfield { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
