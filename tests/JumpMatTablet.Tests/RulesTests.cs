/*
 * Checks the app's rules that run without a screen: decoding 13-byte mat notifications, session
 * sign-in and sign-out, PIN checks, jump figures derived from flight and contact times, unit
 * formatting, metric fallbacks and colour hex strings. Notification builds the raw bytes that
 * InputMessage decodes. Each test builds its own objects, so no state is shared and tests can run
 * in any order.
 */
using System;
using System.Linq;
using JumpMatTablet.Bluetooth.Models;
using JumpMatTablet.Models;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Utilities;
using Xamarin.Forms;
using Xunit;

namespace JumpMatTablet.Tests
{
    /// <summary>
    /// The rules the pages rest on that need no screen.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Builds a 13-byte notification: one state byte, then three 4-byte unsigned fields.
        /// </summary>
        static byte[] Notification(byte state, uint timestamp, uint id, uint difference)
        {
            // Byte 0 is the state, then timestamp, id and time difference, most significant byte first.
            var bytes = new byte[13];
            bytes[0] = state;
            var fields = new[] { timestamp, id, difference };
            for (int f = 0; f < 3; f++)
            {
                for (int b = 0; b < 4; b++)
                {
                    // Shifts of 24, 16, 8 and 0 put the high byte first, and the byte cast keeps
                    // only the low 8 bits; 70000 (0x00011170) becomes 00 01 11 70 at bytes 1 to 4.
                    bytes[1 + f * 4 + b] = (byte)(fields[f] >> (24 - 8 * b));
                }
            }
            return bytes;
        }

        [Fact]
        public void InputMessageDecodesThirteenByteNotifications()
        {
            var on = new InputMessage(Notification(1, 70000, 5, 450));
            Assert.True(on.IsValid);
            Assert.True(on.Active);
            Assert.Equal(70000, on.Timestamp);
            Assert.Equal(5, on.Id);
            Assert.Equal(450, on.TimeDifference);

            // Only state 1 is checked as active here; state 2 reads as inactive.
            Assert.False(new InputMessage(Notification(2, 1, 1, 1)).Active);
            // One byte short of 13 is enough to make the message invalid, and its fields then read
            // as zero.
            var short_message = new InputMessage(new byte[12]);
            Assert.False(short_message.IsValid);
            Assert.Equal(0, short_message.Timestamp);
            // The cast picks the byte array constructor for the null argument.
            Assert.False(new InputMessage((byte[])null).IsValid);
        }

        [Fact]
        public void SessionSignInAndSignOut()
        {
            var session = new SessionService();
            Assert.False(session.IsSignedIn);
            session.SignIn("Ann", 3, 61.5, true);
            Assert.True(session.IsSignedIn);
            Assert.True(session.IsAdmin);
            Assert.Equal(3, session.UserDatabaseId);
            // Sign-out must reset every value sign-in set, back to false or zero.
            session.SignOut();
            Assert.False(session.IsSignedIn);
            Assert.False(session.IsAdmin);
            Assert.Equal(0, session.UserDatabaseId);
            Assert.Equal(0.0, session.UserWeight);
        }

        [Theory]
        [InlineData("1234", true)]
        [InlineData("0000", true)]
        [InlineData("123", false)]
        [InlineData("12345", false)]
        [InlineData("12a4", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void PinIsFourDigits(string pin, bool valid)
        {
            // Exactly four characters, all digits, with leading zeros allowed; empty and null
            // strings fail.
            Assert.Equal(valid, PinUtilities.IsValidPin(pin));
        }

        [Fact]
        public void JumpFiguresFollowFromFlightAndContactTime()
        {
            var jump = new JumpData(70.0, 500, 200);
            // The expected height matches 9.81 × 0.5² / 8 = 0.3065625 m for a 500 ms flight.
            Assert.Equal(0.30656, jump.HeightJumped, 5);
            // Contact time is in milliseconds, so 200 becomes 0.2 s, giving an RSI of about
            // 1.5328.
            Assert.Equal(jump.HeightJumped / 0.2, jump.ReactiveStrengthIndex, 9);
            Assert.Equal(Math.Sqrt(2 * 9.81 * jump.HeightJumped), jump.TakeOffVelocity, 9);
            Assert.Equal(jump.TakeOffVelocity * 70.0, jump.Power, 9);
            Assert.Equal(70.0 * 9.81 * jump.HeightJumped, jump.Energy, 9);

            // No contact time: no RSI.
            Assert.Equal(0.0, new JumpData(70.0, 500, 0).ReactiveStrengthIndex);
            // A drop jump's height in millimetres gives back its flight time.
            Assert.Equal(494, new JumpData(70.0, 300.0, 150).FlightTime);
        }

        [Fact]
        public void FormattedJumpDataConvertsToTheChosenUnits()
        {
            var centimetres = new HeightMetricList().GetHeightMetricByValue(2);
            var kilograms = new WeightMetricList().GetWeightMetricByValue(1);
            // The weight is given in grams, so 70000 shows as 70.0 in the kilogram metric.
            var formatted = new FormattedJumpData(new JumpData(70000.0, 500, 200), centimetres, kilograms);
            // 0.30656 m is 30.656 cm, shown with two decimals.
            Assert.Equal("30.66", formatted.HeightJumped);
            Assert.Equal(70.0, formatted.GetWeight, 9);
            // 1.5328 rounds to 1.53.
            Assert.Equal("1.53", formatted.ReactiveStrengthIndex);
            // Without a weight metric the stored grams show as kilograms.
            Assert.Equal("70.00kg", new FormattedJumpData(new JumpData(70000.0, 500, 200), centimetres, null).Weight);
            // A stored test falls back to kilograms in the same way as a jump.
            Assert.Equal("70.00kg", new FormattedTest(new JumpMatTablet.Database.Models.Test { Type = 1, Weight = 70000.0 }, centimetres, null).Weight);
        }

        [Fact]
        public void MetricsConvertAndFallBack()
        {
            var heights = new HeightMetricList();
            Assert.Equal(300.0, heights.GetHeightMetricByValue(2).ConvertToMillimetres(30.0), 9);
            // Metric value 4 converts at 25.4 mm per unit, so 12 gives 304.8.
            Assert.Equal(304.8, heights.GetHeightMetricByValue(4).ConvertToMillimetres(12.0), 1);
            // An unknown value 99 falls back to the height metric whose EnumValue is 1.
            Assert.Equal(1, heights.GetHeightMetricByValue(99).EnumValue);
            var weights = new WeightMetricList();
            Assert.Equal(70000.0, weights.GetWeightMetricByValue(1).ConvertToGrams(70.0), 6);
            // For weights, the fallback is the first entry in Metrics.
            Assert.Equal(weights.Metrics.First().EnumValue, weights.GetWeightMetricByValue(99).EnumValue);
            Assert.Equal(1, new JumpTypeList().GetJumpTypeByValue(99).EnumValue);
        }

        [Fact]
        public void HexStringReadsBackAsTheSameColour()
        {
            var colour = Color.FromRgb(27, 42, 74);
            // 27, 42 and 74 are 1B, 2A and 4A in hex, after an opaque alpha of FF.
            Assert.Equal("#FF1B2A4A", colour.GetHexString());
            Assert.Equal(colour, Color.FromHex(StringUtilities.GetHexString(colour)));
            // 0.1 + 0.2 is not exactly 0.3 in binary doubles, so the comparison needs a tolerance.
            Assert.True(DoubleExtension.AlmostEqualTo(0.1 + 0.2, 0.3));
            Assert.False(DoubleExtension.AlmostEqualTo(0.1, 0.2));
        }
    }
}
