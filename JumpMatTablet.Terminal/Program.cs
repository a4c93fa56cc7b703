using System;
using System.IO;
using JumpMatTablet.Database.DependencyServices;
using JumpMatTablet.DependencyServices;
using Xamarin.Forms;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// Starts the app on the text screen: the data folder, the platform's dependency services, then
    /// the main loop on standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data_folder = DataFolder();
            Directory.CreateDirectory(data_folder);

            TextScreen.Platform.Init(Console.Out);

            DependencyService.RegisterSingleton<ISQLite>(new SQLiteService(data_folder));
            DependencyService.RegisterSingleton<ILocalize>(new LocalizeService());

            TextScreen.Platform.LoadApplication(() => new App(new TerminalInitializer()));
            TextScreen.Platform.Run(Console.In, Console.IsInputRedirected);
            return 0;
        }

        /// <summary>
        /// The folder for the database and local storage: JUMPMAT_DATA, else one under the user's
        /// local application data.
        /// </summary>
        public static string DataFolder()
        {
            string data_folder = Environment.GetEnvironmentVariable("JUMPMAT_DATA");
            if (string.IsNullOrEmpty(data_folder))
            {
                data_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JumpMatTablet");
            }
            return data_folder;
        }
    }
}
