/*
 * Parses one comma-separated text line from the jump mat into an event with a type, index,
 * millisecond value and active difference, and stamps it with the local time it was parsed. The
 * name in the first word, taken before any colon, picks the type. Heartbeat lines read a single
 * number from the second word. Active and inactive lines then scan every word for name:value
 * pairs. Any other line stays INVALID with all numbers at zero. ToString gives a one-line summary
 * of the parsed fields.
 */
using System;

namespace JumpMatTablet.Models
{
    public class JumpMatEvent
    {
        public enum JUMP_MAT_EVENT_TYPE
        {
            INVALID,
            HEARTBEAT,
            ACTIVE,
            INACTIVE
        }

        private const string INPUT_HEARTBEAT = "Heartbeat";
        private const string INPUT_MATT_ACTIVE = "@MattActive";
        private const string INPUT_MATT_INACTIVE = "@MattInActive";
        private const string INPUT_MATT_EVENT = "Event";
        private const string INPUT_MATT_ACTIVE_DIFFERENCE = "Diff";
        private const char INPUT_SEPARATOR = ',';
        private const char INPUT_NAME_VALUE_PAIR_SEPARATOR = ':';

        public JumpMatEvent(string jump_mat_input)
        {
            // Every field starts at its default, so any value that is missing or fails to parse
            // stays at zero.
            Recieved = DateTime.Now;
            Type = JUMP_MAT_EVENT_TYPE.INVALID;
            Index = 0;
            Milliseconds = 0;
            ActiveDifference = 0;

            // A null input throws here, because Split is called on it.
            var input_words = jump_mat_input.Split(INPUT_SEPARATOR);
            if (0 != input_words.Length)
            {
                // In "@MattActive:1234,Event:5,Diff:80" the first word is "@MattActive:1234", and
                // the name before the colon is "@MattActive".
                var event_name = input_words[0].Split(INPUT_NAME_VALUE_PAIR_SEPARATOR)[0];
                switch (event_name)
                {
                    case INPUT_HEARTBEAT:
                    {
                        Type = JUMP_MAT_EVENT_TYPE.HEARTBEAT;

                        var heartbeat_value = 0L;
                        // A heartbeat needs exactly two words, as in "Heartbeat,5000", which gives
                        // 5000. "Heartbeat:5000" is a single word, so Milliseconds stays 0.
                        if ((2 == input_words.Length) && (long.TryParse(input_words[1], out heartbeat_value)))
                        {
                            Milliseconds = heartbeat_value;
                        }
                    }
                    break;

                    case INPUT_MATT_ACTIVE:
                        Type = JUMP_MAT_EVENT_TYPE.ACTIVE;
                        break;

                    case INPUT_MATT_INACTIVE:
                        Type = JUMP_MAT_EVENT_TYPE.INACTIVE;
                        break;

                    default:
                        Type = JUMP_MAT_EVENT_TYPE.INVALID;
                        break;
                }

                if ((Type == JUMP_MAT_EVENT_TYPE.ACTIVE) || (Type == JUMP_MAT_EVENT_TYPE.INACTIVE))
                {
                    // The first word is scanned again here, which is how the number after
                    // @MattActive or @MattInActive is picked up.
                    foreach (var input_word in input_words)
                    {
                        var name_value = input_word.Split(INPUT_NAME_VALUE_PAIR_SEPARATOR);
                        // Only words with exactly one colon are read. When a name appears more
                        // than once, the last value that parses wins.
                        if (2 == name_value.Length)
                        {
                            var name = name_value[0];
                            var int_value = 0;
                            switch (name)
                            {
                                case INPUT_MATT_ACTIVE:
                                {
                                    var milliseconds = 0L;
                                    // Each time key counts only when it matches the event type, so
                                    // an inactive line carrying @MattActive leaves Milliseconds at
                                    // 0.
                                    if ((Type == JUMP_MAT_EVENT_TYPE.ACTIVE) && (long.TryParse(name_value[1], out milliseconds)))
                                    {
                                        Milliseconds = milliseconds;
                                    }
                                }
                                break;

                                case INPUT_MATT_INACTIVE:
                                {
                                    var milliseconds = 0L;
                                    if ((Type == JUMP_MAT_EVENT_TYPE.INACTIVE) && (long.TryParse(name_value[1], out milliseconds)))
                                    {
                                        Milliseconds = milliseconds;
                                    }
                                }
                                break;

                                case INPUT_MATT_EVENT:
                                    if (int.TryParse(name_value[1], out int_value))
                                    {
                                        Index = int_value;
                                    }
                                    break;

                                case INPUT_MATT_ACTIVE_DIFFERENCE:
                                {
                                    var milliseconds = 0L;
                                    // The difference is kept only for active events.
                                    // "@MattInActive:2000,Event:6,Diff:80" gives Milliseconds 2000
                                    // and Index 6, but ActiveDifference stays 0.
                                    if ((Type == JUMP_MAT_EVENT_TYPE.ACTIVE) && (long.TryParse(name_value[1], out milliseconds)))
                                    {
                                        ActiveDifference = milliseconds;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        public DateTime Recieved { get; private set; }

        public JUMP_MAT_EVENT_TYPE Type { get; private set; }

        public int Index { get; private set; }

        public long Milliseconds { get; private set; }

        public long ActiveDifference { get; private set; }

        public override string ToString()
        {
            var event_string = string.Empty;
            switch (Type)
            {
                case JUMP_MAT_EVENT_TYPE.HEARTBEAT:
                    event_string = INPUT_HEARTBEAT;
                    break;

                case JUMP_MAT_EVENT_TYPE.ACTIVE:
                    event_string = "Active";
                    break;

                case JUMP_MAT_EVENT_TYPE.INACTIVE:
                    event_string = "Inactive";
                    break;

                default:
                    event_string = "Invalid";
                    break;
            }

            // "F" is the full date and time pattern, formatted with the current culture.
            return string.Format("{0} {1} {2} {3} {4}", Recieved.ToString("F"), event_string, Index, Milliseconds, ActiveDifference);
        }
    }
}
