/*
 * Id stays 0 until SQLite assigns an auto-increment key, which starts at 1, so IsValid marks
 * stored rows.
 */
using SQLite;

namespace JumpMatTablet.Database.Models
{
    public class BaseModel
    {
        public const int INVALID_ID = 0;

        public BaseModel()
        {
            Id = INVALID_ID;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool IsValid
        {
            get { return Id > INVALID_ID; }
        }
    }
}
