/*
 * Contract for one current-user session: read-only identity and admin flag, a writable weight, and
 * calls that set or clear them.
 */
namespace JumpMatTablet.Session.Services
{
    public interface ISessionService
    {
        int UserDatabaseId { get; }
        string UserName { get; }
        double UserWeight { get; set; }

        bool IsSignedIn { get; }
        bool IsAdmin { get; }

        void SignIn(string name, int database_id, double weight, bool isAdmin);
        void SignOut();
    }
}
