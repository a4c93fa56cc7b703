using System.IO;
using JumpMatTablet.Database.DependencyServices;
using SQLite;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// Opens the app's SQLite databases in the data folder.
    /// </summary>
    public class SQLiteService : ISQLite
    {
        private readonly string m_dataFolder;

        public SQLiteService(string data_folder)
        {
            m_dataFolder = data_folder;
        }

        public SQLiteConnection GetConnection(string file_name)
        {
            return new SQLiteConnection(Path.Combine(m_dataFolder, file_name));
        }
    }
}
