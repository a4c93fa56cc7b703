/*
 * Text setting keyed by Name; holds the database version, admin id, jump mat type and paired
 * device name.
 */
using SQLite;

namespace JumpMatTablet.Database.Models
{
    public class NameValuePair
    {
        public const int INVALID_ID = 0;

        public NameValuePair()
        {
            Id = INVALID_ID;
            Name = string.Empty;
            Value = string.Empty;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Not unique: a name with two rows reads as missing.
        /// </summary>
        [Indexed]
        public string Name { get; set; }

        public string Value { get; set; }

        public bool isValid
        {
            get { return Id > INVALID_ID; }
        }
    }
}
