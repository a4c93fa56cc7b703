using SQLite;

namespace JumpMatTablet.Database.DependencyServices
{
    /// <summary>
    /// Interface for getting the SQLite connection
    /// </summary>
    public interface ISQLite
    {
        /// <summary>
        /// Creates and returns the SQLite connection
        /// </summary>
        /// <returns></returns>
        SQLiteConnection GetConnection(string file_name);
    }
}
