/*
 * One test of an athlete, found through the indexed AthleteId; the short CreateTest overload
 * leaves Height and Attributes at 0.
 */
using System;
using SQLite;

namespace JumpMatTablet.Database.Models
{
    public class Test : BaseModel
    {
        public Test()
        {
            AthleteId = 0;
            Height = 0;
            Received = new DateTime(1970, 1, 1);
            Type = 0;
            Weight = 0;
            Attributes = 0;
        }

        [Indexed]
        public int AthleteId { get; set; }

        public double Height { get; set; }

        public DateTime Received { get; set; }

        /// <summary>
        /// Filtering by a Type of 0 returns all types.
        /// </summary>
        public int Type { get; set; }

        public double Weight { get; set; }

        public int Attributes { get; set; }
    }
}
