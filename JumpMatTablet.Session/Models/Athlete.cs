/*
 * Holds the current athlete's name, database id, weight and admin flag. SignIn sets all four
 * together and SignOut clears them together. The constructor calls SignOut, so a new instance
 * starts signed out.
 */
namespace JumpMatTablet.Session.Models
{
    public class Athlete
    {
        public Athlete()
        {
            SignOut();
        }

        #region Properties

        private string m_name;
        public string Name
        {
            get { return m_name; }
        }

        int m_databaseId;
        public int DatabaseId
        {
            get { return m_databaseId; }
        }

        private double m_weight;
        public double Weight
        {
            get { return m_weight; }
            set { m_weight = value; }
        }

        public bool IsSignedIn
        {
            // Signed-in state comes only from the name: SignIn with a null or empty name leaves
            // this false even though the id, weight and admin flag are set.
            get { return !string.IsNullOrEmpty(m_name); }
        }

        bool m_isAdmin;
        public bool IsAdmin
        {
            get { return m_isAdmin; }
        }
        #endregion Properties

        public void SignIn(string name, int database_id, double weight, bool isAdmin)
        {
            m_name = name;
            m_databaseId = database_id;
            m_weight = weight;
            m_isAdmin = isAdmin;
        }

        public void SignOut()
        {
            m_name = string.Empty;
            m_databaseId = 0;
            m_weight = 0.0;
            m_isAdmin = false;
        }
    }
}
