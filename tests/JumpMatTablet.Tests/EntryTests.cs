/*
 * Drives the app through a Tablet harness: each Run takes a script of commands (type, tap, pick,
 * cancel, ok, wait) and returns the text the screens printed. In that text '== Title ==' heads a
 * screen, '[n]' numbers the controls a command can address and '! Title: message' marks an alert.
 * A tablet keeps its database and settings between runs, so a later Run starts from what an
 * earlier one stored, and the tests read both back through Database() and Setting(). Scripts are
 * joined from the harness's command lists with Script, and variants swap single commands with
 * Select. The last test skips the harness and checks DatabaseService directly on a temporary
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using JumpMatTablet.Database.DependencyServices;
using JumpMatTablet.Database.Models;
using JumpMatTablet.Database.Services;
using JumpMatTablet.Terminal;
using Xamarin.Forms;
using Xunit;

namespace JumpMatTablet.Tests
{
    /// <summary>
    /// The entry pages (start, admin sign-up, pairing, user type, sign-up, log in, jump mode, sign out)
    /// through the head as a user starts it, then the database rules they rest on. The idle carousel
    /// has no test: nothing in the app navigates to it.
    /// </summary>
    public class EntryTests
    {
        /// <summary>
        /// Multiline lets ^ and $ match at each line, so the result lists every screen title in the
        /// order shown; for example "x\n== Admin ==\n" gives ["Admin"].
        /// </summary>
        static string[] Titles(string output)
        {
            return Regex.Matches(output, "^== (.*) ==$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void StartOpensAdminSignUpThenUserTypeSelection()
        {
            using var tablet = new Tablet();
            // With no commands and an empty store, the run stops on the start screen, which is
            // admin sign-up with Back disabled.
            var first = tablet.Run();
            Assert.StartsWith("== Create Admin ==", first);
            Assert.Contains("button \"Back\" (disabled)", first);

            tablet.Run(Tablet.AdminSignUp);
            // Once an admin is stored, a fresh run no longer starts at admin sign-up but at user
            // type selection.
            Assert.StartsWith("== Jump system ==", tablet.Run());
        }

        [Fact]
        public void AdminSignUpStoresTheAdminAndOpensPair()
        {
            using var tablet = new Tablet();
            // Only the command "type 9 4" becomes "type 9 5", so the second passcode differs from
            // the first; every other command of the sign-up script is kept.
            var differing = tablet.Run(Tablet.AdminSignUp.Select(c => c == "type 9 4" ? "type 9 5" : c).ToArray());
            Assert.Contains("! Sign Up: The two passcodes did not match", differing);
            // After the mismatch alert, the last screen holds eight entries that have empty text
            // and no placeholder, so the form was cleared.
            Assert.Equal(8, Regex.Matches(Tablet.LastScreen(differing), "entry \"\" = \"\"").Count);

            var output = tablet.Run(Tablet.AdminSignUp);
            Assert.Contains("! Admin Created:", output);
            Assert.StartsWith("== Pair ==", Tablet.LastScreen(output));
            using var db = tablet.Database();
            // Single also proves that the refused attempt on this same tablet stored no athlete.
            var admin = db.Table<Athlete>().Single();
            // The weight is stored as 70000.0; the data page in ManageTests shows this as 70.00Kg,
            // so the store keeps grams.
            Assert.Equal(("Ann", "1234", 70000.0), (admin.Name, admin.Pin, admin.Weight));
            // The setting holds the admin's id as text.
            Assert.Equal(admin.Id.ToString(), tablet.Setting("DatabaseAdminUser"));
        }

        [Fact]
        public void PairingStoresTheMatAndKeepsTheSingleTypeAfterTheRefusal()
        {
            using var tablet = new Tablet();
            var output = tablet.Run(Tablet.AdminSignedUpAndPaired);
            // The scan lists the mat JM_1234 with its Pair button as control [1].
            Assert.Contains("JM_1234\n[1] button \"Pair\"\n", output);
            Assert.Contains("! Pair: Your JumpMat could not be verified", output);
            // Although verification is refused, the run sets the mat LED to 0, ends on user type
            // selection, and stores both the mat's name and type 1.
            Assert.Contains("mat LED 0\n== Jump system ==", Tablet.LastScreen(output));
            Assert.Equal("JM_1234", tablet.Setting("DatabasePairedDeviceName"));
            Assert.Equal("1", tablet.Setting("DatabaseJumpMatType"));

            // From Admin, the refusal's Contact choice opens the contact page and Pair goes back.
            var again = tablet.Run(Tablet.Script(Tablet.LogInAnn, new[] { "tap 10", "tap 5", "wait 5", "tap 1", "cancel" }));
            var admin = Tablet.LastScreen(again);
            // The contact page shows in the output as an "open" line ahead of the Admin screen,
            // and that screen still reports the single-mat version.
            Assert.StartsWith("open http://www.fslscoreboards.example/contact/", admin);
            Assert.Contains("== Admin ==", admin);
            Assert.Contains("Version: Single", admin);
        }

        [Fact]
        public void GuestOpensJumpModeNotSignedIn()
        {
            using var tablet = new Tablet();
            // On user type selection, tap 1 enters as a guest.
            var guest = Tablet.LastScreen(tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, new[] { "tap 1" })));
            Assert.StartsWith("== Choose a jump mode ==\nName:\nGuest\n", guest);
            Assert.Contains("button \"Data\" (disabled)", guest);
            Assert.Contains("button \"Progress\" (disabled)", guest);
            Assert.Contains("button \"Export\" (disabled)", guest);
            // The word Admin appears nowhere on the guest's screen, not even as a disabled button.
            Assert.DoesNotContain("Admin", guest);
        }

        [Fact]
        public void AthleteSignUpIsRefusedBySingleLimit()
        {
            using var tablet = new Tablet();
            var refused = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, new[] { "tap 3", "cancel" }));
            // Type 1 allows one athlete and the admin already fills that place, so sign-up is
            // refused and Cancel returns to user type selection.
            Assert.Contains("! Sign Up: This version of the software can only store 1 athletes", refused);
            Assert.StartsWith("== Jump system ==", Tablet.LastScreen(refused));
        }

        [Fact]
        public void LogInRefusesAWrongPinAndSignsInWithTheRightOne()
        {
            using var tablet = new Tablet();
            // The log-in script gets one wrong passcode command ("type 5 9" for "type 5 4"), and
            // "ok" dismisses the refusal alert.
            var wrong = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn.Select(c => c == "type 5 4" ? "type 5 9" : c).ToArray(), new[] { "ok" }));
            Assert.Contains("! Log In: Unable to find athlete with the given name or passcode", wrong);
            var cleared = Tablet.LastScreen(wrong);
            // Four cleared entries and a disabled Log In button show that the form is reset after
            // a refusal.
            Assert.Equal(4, Regex.Matches(cleared, "entry \"\" = \"\"").Count);
            Assert.Contains("button \"Log In\" (disabled)", cleared);

            // The tablet still holds Ann from the first run, so the log-in script alone is enough
            // to sign in.
            var right = Tablet.LastScreen(tablet.Run(Tablet.LogInAnn));
            Assert.StartsWith("== Choose a jump mode ==\nName:\nAnn\n", right);
            Assert.Contains("button \"Data\"\n", right);
        }

        [Fact]
        public void JumpModeTilesOpenTheirTestsAndTheAdminGetsAdmin()
        {
            using var tablet = new Tablet();
            tablet.Run(Tablet.AdminSignedUpAndPaired);
            // Back is button 5 on the jump-only page (after its two pickers) and 3 on the others.
            var output = tablet.Run(Tablet.Script(Tablet.LogInAnn, new[] { "tap 2", "tap 5", "tap 3", "tap 3", "tap 4", "tap 3", "tap 5", "tap 3", "tap 10" }));
            Assert.Contains("[10] button \"Admin\"", output);
            var mode = "Choose a jump mode";
            // TakeLast(10) drops the screens of the log-in; the titles alternate between the mode
            // page and each test page in tile order, ending at Admin.
            Assert.Equal(new[] { mode, "Jump Only", mode, "Rebound Jump", mode, "Repeat Jump", mode, "Drop Jump", mode, "Admin" }, Titles(output).TakeLast(10));
        }

        [Fact]
        public void SignOutClearsTheSessionAndReturnsToUserTypeSelection()
        {
            using var tablet = new Tablet();
            tablet.Run(Tablet.AdminSignedUpAndPaired);
            var output = tablet.Run(Tablet.Script(Tablet.LogInAnn, new[] { "tap 9", "tap 1" }));
            // Sign out (tap 9) leads to user type selection, and there tap 1 enters as a guest
            // again.
            Assert.Equal(new[] { "Choose a jump mode", "Jump system", "Choose a jump mode" }, Titles(output).TakeLast(3));
            var guest = Tablet.LastScreen(output);
            Assert.Contains("Name:\nGuest\n", guest);
            Assert.Contains("button \"Data\" (disabled)", guest);
            Assert.DoesNotContain("Admin", guest);
        }

        [Fact]
        public void DatabaseKeepsNamesUniquePinsExactAndOneAdmin()
        {
            // The finally block deletes the temporary folder and everything in it, even when an
            // assertion fails.
            var folder = Directory.CreateTempSubdirectory("jumpmat").FullName;
            try
            {
                // The store finds its connection through the platform's dependency service.
                var context = SynchronizationContext.Current;
                TextScreen.Platform.Init(TextWriter.Null);
                // The context saved before Init is put back, so whatever Init installs does not
                // stay for the rest of the test; its text output is discarded.
                SynchronizationContext.SetSynchronizationContext(context);
                // Each SQLiteService is rooted at the temporary folder, so the store starts empty.
                DependencyService.RegisterSingleton<ISQLite>(new SQLiteService(folder));
                var db = new DatabaseService();
                Assert.False(db.HasAdmin());
                Assert.Equal(0, db.JumpMatType);
                // An empty store reports no admin, mat type 0 and an empty paired device name.
                Assert.Equal(string.Empty, db.PairedDeviceName);

                Assert.True(db.CreateAthlete("Ann", "1234", 70000.0));
                // A second athlete named Ann throws even with another passcode, and the count
                // stays at 1.
                Assert.ThrowsAny<Exception>(() => db.CreateAthlete("Ann", "5678", 60000.0));
                Assert.Equal(1, db.AthleteCount);

                int id = -1;
                double weight = -1.0;
                Assert.False(db.VerifyAthlete("Ann", "4321", ref id, ref weight));
                Assert.False(db.VerifyAthlete("Bob", "1234", ref id, ref weight));
                // Both refusals, one for a wrong passcode and one for an unknown name, leave the
                // ref values untouched at -1.
                Assert.Equal((-1, -1.0), (id, weight));
                // A match fills id and weight through the refs.
                Assert.True(db.VerifyAthlete("Ann", "1234", ref id, ref weight));
                Assert.Equal(70000.0, weight);

                Assert.True(db.SetAdminAccount(id));
                // Ann is the only athlete, so id + 1 names none; that call returns false, and only
                // Ann's id counts as admin.
                Assert.False(db.SetAdminAccount(id + 1));
                Assert.True(db.IsAdminAccount(id));
                Assert.False(db.IsAdminAccount(id + 1));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
