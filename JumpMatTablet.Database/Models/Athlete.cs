/*
 * Athlete row with a unique index on Name, so inserting a second athlete with an existing name
 * fails.
 */
using SQLite;

namespace JumpMatTablet.Database.Models
{
    public class Athlete : BaseModel
    {
        public Athlete()
        {
            Name = string.Empty;
            Pin = string.Empty;
            Weight = 0;
        }

        [Indexed(Unique = true)]
        public string Name { get; set; }

        public string Pin { get; set; }

        public double Weight { get; set; }
    }
}
