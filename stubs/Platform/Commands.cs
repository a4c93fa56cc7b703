// Stand-in for the tablet's touch screen and keyboard: text commands act on the numbered views as a finger would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Xamarin.Forms;

namespace TextScreen
{
    /// <summary>
    /// Runs one command line against the last printed screen.
    /// </summary>
    internal static class Commands
    {
        public static void Run(string line)
        {
            if (line.Length == 0)
            {
                return;
            }

            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0];

            switch (command)
            {
                case "ok":
                case "cancel":
                    if (!Platform.HasAlert)
                    {
                        Refuse("no alert is open");
                        return;
                    }
                    Platform.AnswerAlert(command == "ok");
                    return;
                case "wait":
                    double seconds;
                    if (words.Length != 2 || !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                    {
                        Refuse("usage: wait S");
                        return;
                    }
                    Platform.Loop.Advance(TimeSpan.FromSeconds(seconds), Platform.Settle);
                    return;
                case "mat":
                    Mat(words);
                    return;
                case "tap":
                case "type":
                case "pick":
                case "toggle":
                case "date":
                    break;
                default:
                    Refuse("unknown command: " + command);
                    return;
            }

            if (Platform.HasAlert)
            {
                Refuse("an alert is open: ok or cancel");
                return;
            }

            View view = Target(words);
            if (view == null)
            {
                return;
            }
            if (!view.IsEnabled)
            {
                Refuse("[" + words[1] + "] is disabled");
                return;
            }

            switch (command)
            {
                case "tap":
                    Tap(view);
                    break;
                case "type":
                    Type(view, line);
                    break;
                case "pick":
                    Pick(view, words);
                    break;
                case "toggle":
                    if (view is Switch toggle)
                    {
                        toggle.IsToggled = !toggle.IsToggled;
                    }
                    else
                    {
                        Refuse("[" + words[1] + "] is not a switch");
                    }
                    break;
                case "date":
                    SetDate(view, words);
                    break;
            }
        }

        private static View Target(string[] words)
        {
            int number;
            if (words.Length < 2 || !int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                Refuse("usage: " + words[0] + " N ...");
                return null;
            }
            IReadOnlyList<View> targets = Platform.Targets;
            if (number < 1 || number > targets.Count)
            {
                Refuse("no view [" + number + "]");
                return null;
            }
            return targets[number - 1];
        }

        private static void Tap(View view)
        {
            if (view is Button button)
            {
                // This stub raises only the button's Clicked event and command, whereas a finger
                // on a Xamarin.Forms button also raises Pressed and Released.
                button.SendClicked();
                return;
            }

            List<TapGestureRecognizer> taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
            {
                Refuse(view is ListView ? "use pick N I for a list row" : "not a button: use type, pick, toggle or date");
                return;
            }
            // In this stub, each tap recognizer fires once, whatever its NumberOfTapsRequired,
            // whereas Xamarin.Forms fires a recognizer only after that many taps.
            foreach (TapGestureRecognizer tap in taps)
            {
                tap.SendTapped(view);
            }
        }

        private static void Type(View view, string line)
        {
            // The text is everything after the number and one space; it may be empty or hold spaces.
            string rest = line.Substring(line.IndexOf(' ')).TrimStart();
            int space = rest.IndexOf(' ');
            string text = space < 0 ? string.Empty : rest.Substring(space + 1);

            if (view is Entry entry)
            {
                entry.Text = Limit(text, entry.MaxLength);
            }
            else
            {
                Refuse("not an entry");
            }
        }

        private static string Limit(string text, int maxLength)
        {
            // The keyboard takes no more characters than the entry allows.
            return maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        private static void Pick(View view, string[] words)
        {
            int index;
            if (words.Length != 3 || !int.TryParse(words[2], NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                Refuse("usage: pick N I");
                return;
            }

            switch (view)
            {
                case Picker picker:
                    if (index >= picker.Items.Count)
                    {
                        Refuse("no item " + index);
                        return;
                    }
                    picker.SelectedIndex = index;
                    break;
                case ListView list:
                    IList<Cell> rows = Screen.Rows(list);
                    if (index >= rows.Count)
                    {
                        Refuse("no row " + index);
                        return;
                    }
                    if (!rows[index].IsEnabled)
                    {
                        Refuse("row " + index + " is disabled");
                        return;
                    }
                    list.NotifyRowTapped(index, rows[index]);
                    break;
                default:
                    Refuse("not a picker or list");
                    break;
            }
        }

        private static void SetDate(View view, string[] words)
        {
            DateTime date;
            if (words.Length != 3 || !DateTime.TryParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                Refuse("usage: date N YYYY-MM-DD");
                return;
            }
            if (view is DatePicker picker)
            {
                picker.Date = date;
            }
            else
            {
                Refuse("not a date");
            }
        }

        private static void Mat(string[] words)
        {
            uint timestamp;
            uint difference;
            if (words.Length != 4 || (words[1] != "on" && words[1] != "off")
                || !uint.TryParse(words[2], NumberStyles.None, CultureInfo.InvariantCulture, out timestamp)
                || !uint.TryParse(words[3], NumberStyles.None, CultureInfo.InvariantCulture, out difference))
            {
                Refuse("usage: mat on|off T D");
                return;
            }

            // The mat's notifications arrive off the main thread, as Bluetooth callbacks do.
            bool sent = Task.Run(() => JumpMat.Notify(words[1] == "on", timestamp, difference)).GetAwaiter().GetResult();
            if (!sent)
            {
                Refuse("the mat is not connected");
            }
        }

        private static void Refuse(string reason)
        {
            Platform.Print("? " + reason);
        }
    }
}
