/*
 * Drives the tablet head through the Tablet helper's command scripts and checks both the printed
 * screens and the database rows left behind. Jumps and Drops turn contact and flight times into
 * the timed mat on/off lines the head reads. StoredJumps reads the stored tests back in Id and
 * jump order, while Series and After cut chart points and single screens out of the printed
 * output. Each test makes its own Tablet, so its data folder starts empty, and a second Run in the
 * same test sees what the first stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JumpMatTablet.Database.Models;
using Xunit;

namespace JumpMatTablet.Tests
{
    /// <summary>
    /// The jump test, Progress and the jump mat link through the head as a user starts it, then the
    /// branches they rest on: each jump type's stop and figures, the pickers, Restart, the leg filter,
    /// and the test page without the mat.
    /// </summary>
    public class JumpTests
    {
        /// <summary>Standing on the mat from mat time t, then one take-off and landing per contact/flight pair (ms).</summary>
        static IEnumerable<string> Jumps(int t, params int[] contactThenFlight)
        {
            // Each line gives the mat time, then the time spent in the state just left; the
            // opening stand has 0. Jumps(1000, 250, 450) yields on 1000 0, off 1250 250, on 1700
            // 450.
            yield return $"mat on {t} 0";
            // Times must come in pairs, contact then flight, and the feed ends with the athlete
            // standing, so a later off line can carry on from there.
            for (int i = 0; i < contactThenFlight.Length; i += 2)
            {
                t += contactThenFlight[i];
                yield return $"mat off {t} {contactThenFlight[i]}";
                t += contactThenFlight[i + 1];
                yield return $"mat on {t} {contactThenFlight[i + 1]}";
            }
        }

        /// <summary>Drop jumps from off the mat: a landing and a take-off after each contact time (ms).</summary>
        static IEnumerable<string> Drops(int t, params int[] contacts)
        {
            foreach (var contact in contacts)
            {
                // There is no opening stand; each drop begins with a landing after a 300 ms
                // flight. Drops(1000, 200, 1500) yields on 1000 300, off 1200 200, on 1900 300,
                // off 3400 1500.
                yield return $"mat on {t} 300";
                t += contact;
                yield return $"mat off {t} {contact}";
                // 700 ms pass off the mat before the next landing.
                t += 700;
            }
        }

        /// <summary>Each stored test's jumps as "contact/flight", in jump order.</summary>
        static string[] StoredJumps(Tablet tablet)
        {
            using var db = tablet.Database();
            // Gives one string per test, and a test without jumps gives an empty string.
            return db.Table<Test>().ToList().OrderBy(t => t.Id)
                .Select(t => string.Join(" ", db.Table<Jump>().Where(j => j.TestId == t.Id).ToList().OrderBy(j => j.TestIndex).Select(j => $"{j.ContactTime}/{j.FlightTime}")))
                .ToArray();
        }

        static string[] Series(string screen)
        {
            // Multiline lets ^ and $ match each printed line; group 1 is the point list after the
            // quoted series name, such as (0, 196.2) (1, 216.311).
            return Regex.Matches(screen, "^chart: series \"[^\"]*\"(.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.Trim()).ToArray();
        }

        /// <summary>The screen printed after the last time the command was typed.</summary>
        static string After(string output, string command)
        {
            // Skips the "> " prompt, the command and its newline, which is the command's length
            // plus 3; for "tap 4" that is 8 characters.
            var rest = output.Substring(output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal) + command.Length + 3);
            var next = rest.IndexOf("\n> ", StringComparison.Ordinal);
            // Keeps the newline that ends the screen and stops before the next prompt; with no
            // later prompt, the rest of the output is returned.
            return next < 0 ? rest : rest.Substring(0, next + 1);
        }

        [Fact]
        public void JumpOnlyTestShowsItsJumpsAndDoneStoresThem()
        {
            using var tablet = new Tablet();
            // Six jumps are fed; the test stops after five.
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn, new[] { "tap 2" },
                Jumps(1000, 250, 450, 200, 500, 200, 500, 200, 500, 200, 500, 200, 500), new[] { "tap 4" }));
            Assert.Contains("Jumping in progress, 1 jumps complete\n", output);
            Assert.Contains("Jumps complete: 5\n", output);
            // Height is g·t²/8 with g = 9.81, so a 450 ms flight gives 9.81 × 0.2025 / 8 = 0.24832
            // m and a 500 ms flight gives 306.56 mm.
            Assert.Contains("1\nFlight Time:\n450milliseconds\nHeight:\n248.32mm\n2\nFlight Time:\n500milliseconds\nHeight:\n306.56mm\n", output);
            // Done turns the mat LED off before the jump mode page is printed.
            Assert.StartsWith("mat LED 0\n== Choose a jump mode ==", Tablet.LastScreen(output));

            // The sixth jump fed in is not stored.
            Assert.Equal(new[] { "250/450 200/500 200/500 200/500 200/500" }, StoredJumps(tablet));
            using var db = tablet.Database();
            var test = db.Table<Test>().Single();
            Assert.Equal((1, 0, 70000.0, 0.0), (test.Type, test.Attributes, test.Weight, test.Height));
        }

        [Fact]
        public void DoneAfterASecondTestOpensProgressChartingBothAndDoneReturnsToJumpMode()
        {
            using var tablet = new Tablet();
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn,
                new[] { "tap 2" }, Jumps(1000, 250, 450, 200, 500), new[] { "tap 4", "tap 2" }, Jumps(9000, 200, 400, 200, 420), new[] { "tap 4", "tap 7" }));
            // Takes the screen printed by the second Done, which ends before tap 7. Flights of 400
            // and 420 ms give 196.2 and 216.311 mm by the same formula.
            var progress = After(output, "tap 4");
            Assert.StartsWith("mat LED 0\n== Progress ==", progress);
            Assert.Contains("\"Select Type\" = \"Jump Only\"", progress);
            Assert.Contains("\"Select Metric\" = \"Height\" (Flight Time | Height)", progress);
            Assert.Matches("\"Select From Date\" = \"\\d\\d/\\d\\d/\\d{4}\" \\(\\S+ \\| \\S+\\)", progress);
            // Scatter and line for the new test, then for the earlier one.
            Assert.Equal(new[] { "(0, 196.2) (1, 216.311)", "(0, 196.2) (1, 216.311)", "(0, 248.316) (1, 306.563)", "(0, 248.316) (1, 306.563)" }, Series(progress));
            Assert.Contains("[8] button \"Back\" (disabled)", progress);
            Assert.StartsWith("== Choose a jump mode ==", Tablet.LastScreen(output));
        }

        [Fact]
        public void MatLinkCarriesEventsToTheTestPageAndLedStatesToTheMat()
        {
            using var tablet = new Tablet();
            // The mat event comes after sign-up but before the wait that lets the mat connect, so
            // the head rejects it.
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignUp, new[] { "mat on 500 0" }, Tablet.AdminSignedUpAndPaired.Skip(Tablet.AdminSignUp.Length), Tablet.LogInAnn,
                new[] { "tap 2", "mat on 1000 0", "mat off 1250 250", "mat on 1700 450", "tap 5" }));
            Assert.Contains("> mat on 500 0\n? the mat is not connected", output);
            Assert.Contains("> mat on 1000 0\nmat LED 1\n== Jump Only ==\nPlease jump when ready\n", output);
            Assert.Contains("> mat on 1700 450\nmat LED 2\n== Jump Only ==\nJumping in progress, 1 jumps complete\n", output);
            // Amber to prepare, green when ready, amber while jumping, off on leaving the page.
            var test_page = output.Substring(output.LastIndexOf("> tap 6", StringComparison.Ordinal));
            // The slice starts at the login's tap 6, so LED lines from pairing are not counted.
            Assert.Equal("2 1 2 2 0", string.Join(" ", Regex.Matches(test_page, "^mat LED (\\d)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)));
        }

        [Theory]
        // Rebound: the first jump only starts it; the second one's contact time is stored and ends it.
        [InlineData(3, new[] { 250, 450, 180, 400, 200, 420 }, "Jumps complete: 1\n1\nContact Time:\n180milliseconds\n", "180/0")]
        // Repeat: six jumps; a contact over a second is stored as none.
        [InlineData(4, new[] { 1500, 450, 200, 500, 200, 500, 200, 500, 200, 500, 200, 500, 200, 500 }, "Jumps complete: 6\n1\nFlight Time:\n450milliseconds\nContact Time:\nHeight:\n248.32mm\nRSI:\n2\n", "0/450 200/500 200/500 200/500 200/500 200/500")]
        // Drop: five contacts, each kept, with the flight of the 300 mm default drop height.
        [InlineData(5, new[] { 200, 1500, 150, 300, 180, 210 }, "Jumps complete: 5\n1\nContact Time:\n200milliseconds\nRSI:\n1.50\n", "200/494 1500/494 150/494 300/494 180/494")]
        public void EachJumpTypeStopsAfterItsJumpsAndStoresItsFigures(int tile, int[] times, string shown, string stored)
        {
            using var tablet = new Tablet();
            // Drop tests start off the mat, so tile 5 is fed landings and take-offs from Drops.
            var feed = tile == 5 ? Drops(1000, times) : Jumps(1000, times);
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn, new[] { "tap " + tile }, feed, new[] { "tap 2" }));
            Assert.Contains(shown, output);
            // The drop flight 494 is sqrt(8 × 0.3 / 9.81) = 0.4946 s in whole milliseconds. Its
            // RSI of 1.50 is the 300 mm height over the 200 ms contact.
            Assert.Equal(new[] { stored }, StoredJumps(tablet));
            using var db = tablet.Database();
            // Only drop tests store a height, the 300 mm default.
            Assert.Equal(tile == 5 ? 300.0 : 0.0, db.Table<Test>().Single().Height);
        }

        [Fact]
        public void PickersAreStoredRestartClearsJumpsAndProgressFiltersByLeg()
        {
            using var tablet = new Tablet();
            // Sets Type to Right Leg and Movement to Squat on the Jump Only page.
            var right_squat = new[] { "tap 2", "pick 1 1", "pick 2 1" };
            var output = tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn,
                right_squat, Jumps(1000, 250, 450, 200, 500), new[] { "tap 3", "mat off 2600 200", "mat on 3000 400", "tap 4" },
                right_squat, Jumps(9000, 200, 420), new[] { "tap 4" }));
            // Restart keeps the picker values and turns the LED green, since the last line fed
            // before it, at 2400, left the athlete standing.
            Assert.Contains("> tap 3\nmat LED 1\n== Jump Only ==\nPlease jump when ready\n[1] picker \"Type\" = \"Right Leg\"", output);
            // Restart dropped the two jumps before it, so the first test keeps only the 200/400
            // jump made afterwards.
            Assert.Equal(new[] { "200/400", "0/420" }, StoredJumps(tablet));
            using (var db = tablet.Database())
            {
                // Both tests carry the same attributes from the two pickers.
                Assert.All(db.Table<Test>().ToList(), t => Assert.Equal(5, t.Attributes));
            }

            var progress = Tablet.LastScreen(output);
            Assert.Contains("\"Type\" = \"Right Leg\"", progress);
            Assert.Contains("\"Movement\" = \"Squat\"", progress);
            // Four series: two tests, with a scatter and a line each.
            Assert.Equal(4, Series(progress).Length);
            // From the jump mode page: both legs and left leg find none of them, right leg both.
            var filtered = tablet.Run(Tablet.Script(Tablet.LogInAnn, new[] { "tap 7", "pick 1 0", "pick 3 1", "pick 2 2", "pick 2 1" }));
            // An empty date picker with no options means that no test matched the leg filter.
            Assert.Contains("\"Select From Date\" = \"\" ()", After(filtered, "pick 3 1"));
            Assert.Contains("\"Select From Date\" = \"\" ()", After(filtered, "pick 2 2"));
            Assert.Matches("\"Select From Date\" = \"\\S*\" \\(\\S+ \\| \\S+\\)", After(filtered, "pick 2 1"));
        }

        [Fact]
        public void ProgressFromJumpModeComparesTheTwoChosenDates()
        {
            using var tablet = new Tablet();
            tablet.Run(Tablet.Script(Tablet.AdminSignedUpAndPaired, Tablet.LogInAnn, new[] { "tap 2" }, Jumps(1000, 250, 450, 200, 500), new[] { "tap 4" }));
            using (var db = tablet.Database())
            {
                var test = db.Table<Test>().Single();
                test.Received = test.Received.AddDays(-2);
                // Inserts the row again, dated two days back, as a second test whose only jump is
                // 200/400, so Progress has two dates to compare.
                db.Insert(test);
                db.Insert(new Jump { TestId = test.Id, TestIndex = 1, ContactTime = 200, FlightTime = 400 });
            }

            var progress = Tablet.LastScreen(tablet.Run(Tablet.Script(Tablet.LogInAnn, new[] { "tap 7", "pick 1 0", "pick 5 1", "pick 4 1" })));
            Assert.Contains("\"Select Metric\" = \"Height\"", progress);
            // The earlier test, chosen as the first date, then today's.
            Assert.Equal(new[] { "(0, 196.2)", "(0, 196.2)", "(0, 248.316) (1, 306.563)", "(0, 248.316) (1, 306.563)" }, Series(progress));
            // Progress opened by Done after a test disabled Back; opened from jump mode, it
            // disables Done.
            Assert.Contains("[7] button \"Done\" (disabled)", progress);
        }

        [Fact]
        public void WithoutTheMatTheTestPageAsksForItAndAGuestsTestIsNotStored()
        {
            using var tablet = new Tablet();
            // The first run signs up and pairs. The second starts a new head process on the same
            // data folder, with no one logged in.
            tablet.Run(Tablet.AdminSignedUpAndPaired);
            var output = tablet.Run(Tablet.Script(new[] { "tap 1", "tap 1", "wait 5" }, Jumps(1000, 250, 450), new[] { "tap 4" }));
            // Before wait 5 lets the mat connect, the test page asks for the mat.
            Assert.Contains("> tap 1\n== Jump Only ==\nPlease connect a JumpMat\n", output);
            Assert.Contains("> wait 5\nmat LED 2\n== Jump Only ==\nPlease stand on the JumpMat\n", output);
            Assert.Contains("Jumping in progress, 1 jumps complete\n", output);
            Assert.StartsWith("mat LED 0\n== Choose a jump mode ==\nName:\nGuest\n", Tablet.LastScreen(output));
            // The guest's test leaves no row in the tests table.
            Assert.Empty(StoredJumps(tablet));
        }
    }
}
