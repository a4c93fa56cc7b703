/*
 * Derives jump measurements from a flight time, a contact time and a weight. Height comes from the
 * free-fall relation h = g/2 · (t/2)², and take-off velocity, RSI, power and energy are built from
 * that height, so every value is recomputed from the stored times on each read. A jump can also be
 * created from a measured height in millimetres, which is turned back into the flight time it
 * implies.
 */
using JumpMatTablet.Utilities;
using System;
using DbJump = JumpMatTablet.Database.Models.Jump;

namespace JumpMatTablet.Models
{
    public class JumpData
    {
        #region Constants

        /// <summary>
        /// Gravitational acceleration in metres per second squared, used in every derived quantity.
        /// </summary>
        private const double GRAVITY = 9.81;

        #endregion Constants

        #region Instance Variables

        private double m_weight;

        private int m_flightTime;
        private int m_contactTime;

        #endregion Instance Variables

        #region Constructors

        /// <summary>
        /// An int second argument binds to this overload, so a height must be passed as a double to
        /// reach the height constructor.
        /// </summary>
        public JumpData(double weight, int flight_time, int contact_time)
        {
            m_weight = weight;

            m_flightTime = flight_time;
            m_contactTime = contact_time;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:JumpMatTablet.Models.JumpData"/> class.
        /// </summary>
        /// <param name="weight">Weight.</param>
        /// <param name="height">Height.</param>
        /// <param name="contact_time">Contact time.</param>
        public JumpData(double weight, double height, int contact_time)
        {
            m_weight = weight;

            // The private setter turns the height into a flight time and stores only that, so
            // HeightJumped is then read back from the flight time.
            HeightJumped = height;

            m_contactTime = contact_time;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:JumpMatTablet.Models.JumpData"/> class.
        /// </summary>
        /// <param name="jump">Jump.</param>
        /// <param name="weight">Weight.</param>
        public JumpData(DbJump jump, double weight) : this(weight, jump.FlightTime, jump.ContactTime)
        {
        }

        #endregion Constructors

        #region Properties

        public double Weight
        {
            get
            {
                return m_weight;
            }
        }

        public int FlightTime
        {
            get
            {
                return m_flightTime;
            }
        }

        public double FlightTimeSeconds
        {
            get
            {
                return TimeUtilities.MillisecondsToSeconds(FlightTime);
            }
        }

        public int ContactTime
        {
            get
            {
                return m_contactTime;
            }
        }

        public double ContactTimeSeconds
        {
            get
            {
                return TimeUtilities.MillisecondsToSeconds(ContactTime);
            }
        }

        public bool HasContactTime
        {
            get
            {
                return ContactTime > 0;
            }
        }

        public double HeightJumped
        {
            get
            {
                var flight_time_seconds = FlightTimeSeconds;

                // Half the flight time is the rise time. For 500 ms this gives 0.25 s, and 4.905 ×
                // 0.0625 ≈ 0.3066 m.
                var height = (GRAVITY / 2.0) * Math.Pow(flight_time_seconds / 2.0, 2.0);

                return height;
            }
            private set
            {
                // Height is in millimetres and need to be in metres.
                var height = value / 1000;

                // This inverts the getter: t = 2·√(h / 0.5 / g). For 300 mm, h = 0.3 and t ≈
                // 0.4946 s. The int cast drops any fraction, so reading the height back can give
                // slightly less than was set.
                m_flightTime = (int)TimeUtilities.SecondsToMilliseconds((Math.Sqrt(height / 0.5 / GRAVITY) * 2.0));
            }
        }

        public double ReactiveStrengthIndex
        {
            get
            {
                var rsi = 0.0;

                // Without contact time the RSI stays 0 instead of dividing by zero. Otherwise it
                // is height in metres over contact time in seconds.
                if (HasContactTime)
                {
                    rsi = HeightJumped / ContactTimeSeconds;
                }

                return rsi;
            }
        }

        public double TakeOffVelocity
        {
            get
            {
                // Uses v = √(2gh). A 0.3066 m jump gives about 2.45 m/s.
                var velocity = Math.Sqrt(2 * GRAVITY * HeightJumped);

                return velocity;
            }
        }

        public double Power
        {
            get
            {
                // Multiplies velocity by the stored weight as it is, with no gravity factor.
                var power = TakeOffVelocity * Weight;

                return power;
            }
        }

        public double Energy
        {
            get
            {
                // Weight times g times height.
                var energy = Weight * GRAVITY * HeightJumped;

                // For a weight of 70 and a height of 0.3066 m, this gives 70 × 9.81 × 0.3066 ≈
                // 210.5.
                return energy;
            }
        }

        #endregion Properties
    }
}
