/*
 * Read-only view of a database athlete record. It either wraps an existing record or builds a new
 * one from an id, name and weight, and it reads Id, Name and Weight from that record each time
 * they are asked for.
 */
using DbAthlete = JumpMatTablet.Database.Models.Athlete;

namespace JumpMatTablet.Models
{
    public class Athlete
    {
        private DbAthlete m_databaseAthlete;

        public Athlete(DbAthlete athlete)
        {
            m_databaseAthlete = athlete;
        }

        /// <summary>
        /// Builds a fresh database record so that ad hoc athletes behave the same way as stored
        /// ones.
        /// </summary>
        public Athlete(int id, string name, double weight)
        {
            m_databaseAthlete = new DbAthlete();
            m_databaseAthlete.Id = id;
            m_databaseAthlete.Name = name;
            m_databaseAthlete.Weight = weight;
        }

        public int Id
        {
            get
            {
                return m_databaseAthlete.Id;
            }
        }

        public string Name
        {
            get
            {
                return m_databaseAthlete.Name;
            }
        }

        public double Weight
        {
            get
            {
                return m_databaseAthlete.Weight;
            }
        }

        /// <summary>
        /// Returns the name, so an athlete shows as its name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
