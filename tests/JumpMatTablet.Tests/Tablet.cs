using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JumpMatTablet.Database.Models;
using SQLite;

namespace JumpMatTablet.Tests
{
    /// <summary>
    /// Starts the head as a user does, in a fresh data folder, types the given commands into the
    /// text screen and gives back what it printed.
    /// </summary>
    public sealed class Tablet : IDisposable
    {
        public static readonly string[] AdminSignUp =
        {
            "type 1 Ann", "type 2 1", "type 3 2", "type 4 3", "type 5 4",
            "type 6 1", "type 7 2", "type 8 3", "type 9 4", "type 10 70", "tap 11", "ok"
        };

        /// <summary>Admin sign-up, then pairing once the mat has connected: ends on the user type page.</summary>
        public static readonly string[] AdminSignedUpAndPaired = AdminSignUp.Concat(new[] { "wait 5", "tap 1", "ok" }).ToArray();

        /// <summary>From the user type page: logs the admin Ann in with PIN 1234, ending on the jump mode page.</summary>
        public static readonly string[] LogInAnn = { "tap 2", "pick 1 0", "type 2 1", "type 3 2", "type 4 3", "type 5 4", "tap 6" };

        /// <summary>
        /// From the jump mode page of a signed-in athlete: once the mat has connected, a jump-only test
        /// (double leg, counter movement) of five jumps of 450 ms flight and 250 ms contact, saved with Done.
        /// The first such test ends back on the jump mode page.
        /// </summary>
        public static readonly string[] OneJumpOnlyTest =
        {
            "wait 5", "tap 2", "mat on 1000 0", "mat off 1250 250", "mat on 1700 450", "mat off 1950 250", "mat on 2400 450",
            "mat off 2650 250", "mat on 3100 450", "mat off 3350 250", "mat on 3800 450", "mat off 4050 250", "mat on 4500 450", "tap 4"
        };

        public static string[] Script(params IEnumerable<string>[] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        public string DataFolder { get; } = Directory.CreateTempSubdirectory("jumpmat").FullName;

        public string Run(params string[] commands)
        {
            var head = typeof(JumpMatTablet.Terminal.Program).Assembly.Location;
            var start = new ProcessStartInfo("dotnet", $"\"{head}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["JUMPMAT_DATA"] = DataFolder;
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + error.Result;
        }

        /// <summary>The screen printed after the last command.</summary>
        public static string LastScreen(string output)
        {
            int last = output.LastIndexOf("\n> ", StringComparison.Ordinal);
            return last < 0 ? output : output.Substring(output.IndexOf('\n', last + 1) + 1);
        }

        public SQLiteConnection Database()
        {
            return new SQLiteConnection(Path.Combine(DataFolder, "JumpMatTablet.db3"));
        }

        /// <summary>A name/value pair the app stored.</summary>
        public string Setting(string name)
        {
            using var db = Database();
            return db.Table<NameValuePair>().Where(p => p.Name == name).First().Value;
        }

        public void Dispose()
        {
            Directory.Delete(DataFolder, true);
        }
    }
}
