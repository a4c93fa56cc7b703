/*
 * Implements the session contract by forwarding every property and call to one Athlete made in the
 * constructor, so the service holds no other state and starts signed out.
 */
using JumpMatTablet.Session.Models;

namespace JumpMatTablet.Session.Services
{
    public class SessionService : ISessionService
    {
        Athlete m_athlete;

        public SessionService()
        {
            m_athlete = new Athlete();
        }

        public int UserDatabaseId
        {
            get { return m_athlete.DatabaseId; }
        }

        public string UserName
        {
            get { return m_athlete.Name; }
        }

        public double UserWeight
        {
            get { return m_athlete.Weight; }
            // Weight can change without signing in again; the other fields change only through
            // SignIn and SignOut, and SignOut resets this to 0.0.
            set { m_athlete.Weight = value; }
        }

        public bool IsSignedIn
        {
            get { return m_athlete.IsSignedIn; }
        }

        public bool IsAdmin
        {
            get { return m_athlete.IsAdmin; }
        }

        public void SignIn(string name, int database_id, double weight, bool isAdmin)
        {
            m_athlete.SignIn(name, database_id, weight, isAdmin);
        }

        public void SignOut()
        {
            m_athlete.SignOut();
        }
    }
}
