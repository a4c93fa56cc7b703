/*
 * One jump of a test, found through the indexed TestId; deleting a test first deletes each of its
 * jumps.
 */
using SQLite;

namespace JumpMatTablet.Database.Models
{
    public class Jump : BaseModel
    {
        public Jump()
        {
            TestId = 0;
            FlightTime = 0;
            ContactTime = 0;
            TestIndex = 0;
        }

        [Indexed]
        public int TestId { get; set; }

        public int ContactTime { get; set; }

        public int FlightTime { get; set; }

        public int TestIndex { get; set; }
    }
}
