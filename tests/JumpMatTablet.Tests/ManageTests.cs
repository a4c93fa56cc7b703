/*
 * Runs the management pages through the same Tablet harness, starting each test from a script that
 * signs up and pairs the admin and logs Ann in; most tests also store one jump-only test of five
 * jumps. Assertions read the printed screens, the rows left in the Test and Jump tables, the
 * exported CSV file and the stored settings. Confirm alerts are answered with cancel or ok, so one
 * test can check both that a refused delete keeps the data and that a confirmed one removes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JumpMatTablet.Database.Models;
using Xunit;

namespace JumpMatTablet.Tests
{
    /// <summary>
    /// The pages that look after stored tests and the tablet (data, export, admin, settings, hardware)
    /// through the head as a user starts it, then the filters and deletes they rest on.
    /// </summary>
    public class ManageTests
    {
        /// <summary>
        /// The steps run in order: admin sign-up and pairing, Ann's log-in, then one jump-only
        /// test.
        /// </summary>
        static readonly string[] AnnWithOneTest = Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn, Tablet.OneJumpOnlyTest);

        /// <summary>
        /// Each call opens its own connection and disposes of it, so counts taken after later runs
        /// see their changes.
        /// </summary>
        static (int tests, int jumps) Stored(Tablet tablet)
        {
            using var db = tablet.Database();
            return (db.Table<Test>().Count(), db.Table<Jump>().Count());
        }

        [Fact]
        public void DataShowsTheTestAndDeletesItAfterTheConfirm()
        {
            using var tablet = new Tablet();
            // Tap 6 opens Data, pick 1 0 selects the first test, tap 3 is Delete, and cancel
            // refuses the confirmation.
            var output = tablet.Run(Tablet.Script(AnnWithOneTest, new[] { "tap 6", "pick 1 0", "tap 3", "cancel" }));
            Assert.Contains("! Delete Test: Are you sure you want to delete the test of", output);
            var shown = Tablet.LastScreen(output);
            Assert.Contains("Data for\nAnn\n", shown);
            Assert.Contains("Mass\n70.00Kg\nDouble Leg\nCounter Movement\n", shown);
            // There is one row for each of the test's five jumps, all with the same figures.
            Assert.Equal(5, Regex.Matches(shown, "\"70.00Kg \\| 450milliseconds \\| 250milliseconds \\| 248.32mm \\| 0.99 \\|").Count);
            Assert.Equal((1, 5), Stored(tablet));

            // A second run on the same tablet repeats the steps but confirms with ok; afterwards
            // the picker is empty and Delete is disabled.
            var deleted = Tablet.LastScreen(tablet.Run(Tablet.Script(Tablet.LogInAnn, new[] { "tap 6", "pick 1 0", "tap 3", "ok" })));
            Assert.Contains("[1] picker \"Select Test\" = \"\" ()", deleted);
            Assert.Contains("[3] button \"Delete\" (disabled)", deleted);
            // The test's jumps are deleted together with the test.
            Assert.Equal((0, 0), Stored(tablet));
        }

        [Fact]
        public void ExportWritesARowPerJumpAndHandsTheFileToTheShareService()
        {
            using var tablet = new Tablet();
            var output = tablet.Run(Tablet.Script(AnnWithOneTest, new[] { "tap 8", "pick 1 0", "tap 5" }));
            var file = Path.Combine(tablet.DataFolder, "csv-files", "jumpmat-export.csv");
            Assert.Contains($"share: Export complete | Data export complete ({DateTime.Now:dd/MM/yyyy}) | {file}\n", output);
            Assert.Contains("Athletes: Ann\n", Tablet.LastScreen(output));

            using var db = tablet.Database();
            var test = db.Table<Test>().Single();
            var lines = File.ReadAllLines(file);
            // There is one header line plus one row for each of the five jumps.
            Assert.Equal(6, lines.Length);
            Assert.StartsWith("\"Test Id\",\"Test Date and Time\",\"User Id\",\"User Name\",\"Weight Kg\",", lines[0]);
            for (int jump = 1; jump <= 5; jump++)
            {
                // The jump number in each row runs from 1 to 5, and the test date is written as
                // dd/MM/yyyy.
                Assert.StartsWith($"{test.Id},{test.Received:dd/MM/yyyy},1,\"Ann\",70.00,Jump Only,Double Leg,Counter Movement,{jump},450,250,248.32,0.99,2207.25,", lines[jump]);
            }
        }

        [Fact]
        public void AdminShowsCountsKeepsTheAdminAndDeletesAllAthleteData()
        {
            using var tablet = new Tablet();
            // Tap 10 opens Admin, pick 1 0 selects Ann, who is the admin, tap 4 asks to delete all
            // athlete data, and ok confirms.
            var output = tablet.Run(Tablet.Script(AnnWithOneTest, new[] { "tap 10", "pick 1 0", "tap 4", "ok" }));
            Assert.Contains("Users: 1 of 1\nTests: 1\nJumps: 5\n", output);
            Assert.Contains("Device Name: JM_1234\nVersion: Single\n", output);
            // The admin selected: Data is offered, Delete is not.
            Assert.Contains("[2] button \"Data\"\n[3] button \"Delete\" (disabled)\n", output);
            Assert.Contains("! Delete all athlete data:", output);
            // The tests and jumps are gone, but the user count keeps the admin.
            Assert.Contains("Users: 1 of 1\nTests: 0\nJumps: 0\n", Tablet.LastScreen(output));

            Assert.Equal((0, 0), Stored(tablet));
            using var db = tablet.Database();
            Assert.Equal("Ann", db.Table<Athlete>().Single().Name);
        }

        [Fact]
        public void SettingsStoreUnitsAndTheDropJumpHeightInMillimetres()
        {
            using var tablet = new Tablet();
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn,
                new[] { "tap 10", "tap 6", "pick 1 1", "pick 2 1", "type 3 40", "pick 1 3", "tap 4" }));
            // Picker 1 sets the height unit, picker 2 the mass unit, and entry 3 holds the drop
            // jump height.
            Assert.Contains("[3] entry \"(optional)\" = \"30\"\ncm\n", output);
            Assert.Contains("Version:\n" + typeof(Terminal.Program).Assembly.GetName().Version + "\n", output);
            var shown = Tablet.LastScreen(output);
            Assert.StartsWith("open http://www.fslscoreboards.example/\n", shown);
            Assert.Contains("[2] picker \"Choose Mass Metric\" = \"Pounds\"", shown);
            // The 40 cm typed in is kept as 400 mm; after picker 1 moves to index 3, it shows as
            // 400 / 25.4 = 15.748031…, printed as 15.74804 in.
            Assert.Contains("[3] entry \"(optional)\" = \"15.74804\"\nin\n", shown);

            Assert.Equal("4", tablet.Setting("SelectedHeightMetricValue"));
            Assert.Equal("2", tablet.Setting("SelectedWeightMetricValue"));
            // Each unit setting stores its picker index plus one (index 3 gives "4", index 1 gives
            // "2"), and the height is stored in millimetres whatever the unit shown.
            Assert.Equal("400", tablet.Setting("DropJumpHeight"));
        }

        [Fact]
        public void HardwareShowsTheMatAndWritesTheLedSwitchesToIt()
        {
            using var tablet = new Tablet();
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn,
                new[] { "tap 10", "tap 7", "mat on 1000 0", "toggle 1", "toggle 3", "toggle 1", "tap 4" }));
            // Reading only from "> tap 7" onward leaves out the LED 0 written earlier during
            // pairing, which would otherwise count among the matches.
            var hardware = output.Substring(output.IndexOf("> tap 7\n", StringComparison.Ordinal));
            Assert.Contains("Bluetooth Status:\nJumpMat is connected\nDevice Name:\nJM_1234\nInput:\nNo Input\n", hardware);
            // The notification sent by "mat on 1000 0" shows with timestamp 1000 and time
            // difference 0.
            Assert.Contains("State: Active Id: 1 Timestamp: 1000 Time Difference: 0\n", hardware);
            // Off on arrival, amber, amber and red, red, off on leaving.
            var leds = Regex.Matches(hardware, "^mat LED (\\d)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value);
            // Toggle 1 flips the value 2 and toggle 3 flips 4 in the written byte, so the values
            // go 0, 2, 2+4 = 6, 6-2 = 4, and 0 when the page is left.
            Assert.Equal(new[] { "0", "2", "6", "4", "0" }, leds);
        }

        [Fact]
        public void ExportFiltersByTypeLegMovementAndDate()
        {
            using var tablet = new Tablet();
            // The stored test is right leg, squat.
            var test = Tablet.OneJumpOnlyTest.Take(2).Concat(new[] { "pick 1 1", "pick 2 1" }).Concat(Tablet.OneJumpOnlyTest.Skip(2)).ToArray();
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn, test, new[]
            {
                "tap 8", "pick 1 0",
                "pick 4 2", "pick 4 1",                 // rebound, jump only
                "pick 5 1", "pick 5 3", "pick 5 2",     // double, left, right leg
                "pick 6 1", "pick 6 2",                 // counter movement, squat
                $"date 2 {DateTime.Today.AddDays(1):yyyy-MM-dd}", $"date 2 {DateTime.Today.AddDays(-1):yyyy-MM-dd}"
            }));
            var counts = Regex.Matches(output, "^Tests: (\\d+)$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value));
            // The last ten counts follow pick 1 0 and then each filter in turn: rebound gives 0
            // and jump only 1; double and left leg give 0 and right leg 1; counter movement gives
            // 0 and squat 1; tomorrow's date gives 0 and yesterday's gives 1.
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 1, 0, 1, 0, 1 }, counts.TakeLast(10));
            // With the filters that match the test left in place, Export is enabled.
            Assert.Contains("[7] button \"Export\"\n", Tablet.LastScreen(output));
        }
    }
}
