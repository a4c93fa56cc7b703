/*
 * A four-digit PIN entry built from four one-character Entry fields, PinSegment1 to PinSegment4,
 * kept in step with the bindable string Pin. A change to Pin is split into four strings and
 * written to the entries. Typing in an entry checks that the text is a single digit, moves focus
 * on, then rebuilds Pin from all four entries. Each direction compares before writing, so the loop
 * Pin → entries → TextChanged → Pin stops as soon as both sides agree.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace JumpMatTablet.Controls
{
    public partial class PinInput : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// TwoWay by default, so digits typed into the entries flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty PinProperty = BindableProperty.Create(propertyName: "Pin", returnType: typeof(string), declaringType: typeof(PinInput), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleBindablePropertyChanged);
        public string Pin
        {
            set
            {
                // The ordinal equality check keeps an unchanged PIN from being stored again or
                // re-split into the entries.
                if (string.Compare(Pin, value, StringComparison.Ordinal) != 0)
                {
                    SetValue(PinProperty, value);
                    UpdateSegmentsFromPin();
                }
            }
            get
            {
                return (string)GetValue(PinProperty);
            }
        }
        #endregion

        #region Bindable Property Callbacks
        static void HandleBindablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PinInput ctrl;
            if ((ctrl = bindable as PinInput) != null)
            {
                // A null from the binding reads as an empty PIN.
                ctrl.Pin = newValue?.ToString() ?? string.Empty;
                // When a binding sets Pin, the setter above finds the value already stored and
                // skips its own refresh, so the entries are updated explicitly here.
                ctrl.UpdateSegmentsFromPin();
            }
        }
        #endregion

        #region Initializer
        public PinInput()
        {
            InitializeComponent();
        }
        #endregion

        #region Pin Segment Helpers
        string[] GetSegmentsFromPin()
        {
            // A PIN of length 1 to 4 yields its characters padded with empty strings; "72" gives
            // "7", "2", "", "". Length 0 or more than 4 gives four empty strings, so "12345"
            // blanks every entry.
            switch (Pin.Length)
            {
                case 1:
                    return new[]
                    {
                        Pin[0].ToString(), string.Empty, string.Empty, string.Empty
                    };
                case 2:
                    return new[]
                    {
                        Pin[0].ToString(), Pin[1].ToString(), string.Empty, string.Empty
                    };
                case 3:
                    return new[]
                    {
                        Pin[0].ToString(), Pin[1].ToString(), Pin[2].ToString(), string.Empty
                    };
                case 4:
                    return new[]
                    {
                        Pin[0].ToString(), Pin[1].ToString(), Pin[2].ToString(), Pin[3].ToString()
                    };
                default:
                    return new[]
                    {
                        string.Empty, string.Empty, string.Empty, string.Empty
                    };
            }
        }

        /// <summary>
        /// Entry texts are joined in order, and a null entry or null text counts as empty. Gaps
        /// collapse: entries "1", "", "3", "" give Pin "13", and the next split moves the 3 into
        /// the second entry.
        /// </summary>
        void UpdatePinFromSegments()
        {
            /* Update the pin property from the four Entrys.
               * This update triggers a pull-update in each of the segments,
               * where the segments will attempt to make the update themselves first.
               * Duplicity prevents concurrent update to both views and source.
               */
            var segments = new[] { string.Empty, string.Empty, string.Empty, string.Empty };
            if (PinSegment1 != null && PinSegment1.Text != null)
            {
                segments[0] = PinSegment1.Text;
            }
            if (PinSegment2 != null && PinSegment2.Text != null)
            {
                segments[1] = PinSegment2.Text;
            }
            if (PinSegment3 != null && PinSegment3.Text != null)
            {
                segments[2] = PinSegment3.Text;
            }
            if (PinSegment4 != null && PinSegment4.Text != null)
            {
                segments[3] = PinSegment4.Text;
            }
            // Going through the Pin setter means the entries are re-synced only when the joined
            // string differs from the stored PIN.
            Pin = string.Format("{0}{1}{2}{3}", segments[0], segments[1], segments[2], segments[3]);
        }

        void UpdateSegmentsFromPin()
        {
            /* Update the four entrys from the Pin.
               * This update triggers a pull-update in each of the segments,
               * where the segments will attempt to make the update themselves first.
               * Duplicity prevents concurrent update to both views and source.
               */
            var pinChars = GetSegmentsFromPin();
            // GetSegmentsFromPin returns four strings on every path, so this guard always passes.
            if (pinChars.Length == 4)
            {
                // Each entry is written only when its text differs, so unchanged entries raise no
                // TextChanged.
                if (string.Compare(PinSegment1.Text, pinChars[0], StringComparison.Ordinal) != 0)
                {
                    PinSegment1.Text = pinChars[0];
                }
                if (string.Compare(PinSegment2.Text, pinChars[1], StringComparison.Ordinal) != 0)
                {
                    PinSegment2.Text = pinChars[1];
                }
                if (string.Compare(PinSegment3.Text, pinChars[2], StringComparison.Ordinal) != 0)
                {
                    PinSegment3.Text = pinChars[2];
                }
                if (string.Compare(PinSegment4.Text, pinChars[3], StringComparison.Ordinal) != 0)
                {
                    PinSegment4.Text = pinChars[3];
                }
            }
        }
        #endregion

        #region UI Event Handlers
        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // New text is compared with the segment derived from the current Pin, not with the old
            // text. Text that UpdateSegmentsFromPin writes already matches Pin, so its TextChanged
            // is ignored here and the loop ends.
            var segments = GetSegmentsFromPin();
            Entry segment;
            if ((segment = sender as Entry) != null && segments.Length == 4)
            {
                var newSegmentValue = segment.Text;
                if (sender == PinSegment1 && string.Compare(newSegmentValue, segments[0], StringComparison.Ordinal) != 0 ||
                    sender == PinSegment2 && string.Compare(newSegmentValue, segments[1], StringComparison.Ordinal) != 0 ||
                    sender == PinSegment3 && string.Compare(newSegmentValue, segments[2], StringComparison.Ordinal) != 0 ||
                    sender == PinSegment4 && string.Compare(newSegmentValue, segments[3], StringComparison.Ordinal) != 0)
                {
                    // Matches exactly one character 0 to 9; "12", "a" and " " all fail.
                    var digitalRegex = new Regex(@"^[0-9]{1}$");
                    var pinSegmentMatchesDigit = digitalRegex.Match(newSegmentValue);
                    // Empty text is accepted so a digit can be deleted.
                    if (string.IsNullOrEmpty(newSegmentValue) || pinSegmentMatchesDigit.Success)
                    {
                        // Only a newly entered digit moves focus forward. The fourth entry has no
                        // next field, so focus stays there.
                        if (newSegmentValue.Length == 1)
                        {
                            if (sender == PinSegment1)
                            {
                                PinSegment2.Focus();
                            }
                            else if (sender == PinSegment2)
                            {
                                PinSegment3.Focus();
                            }
                            else if (sender == PinSegment3)
                            {
                                PinSegment4.Focus();
                            }
                        }
                    }
                    else
                    {
                        // Rejected input restores the previous text, with a null previous value
                        // becoming empty. This assignment raises TextChanged again, and that
                        // second call passes through the same checks.
                        segment.Text = e.OldTextValue ?? string.Empty;
                    }
                    
                    // Pin is rebuilt after both an accepted change and a reverted one, so it
                    // always reflects what the four entries show.
                    UpdatePinFromSegments();
                }
            }
        }
        #endregion
    }
}
