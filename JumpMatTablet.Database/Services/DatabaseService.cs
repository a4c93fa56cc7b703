using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using JumpMatTablet.Database.DependencyServices;
using JumpMatTablet.Database.Models;
using Xamarin.Forms;

namespace JumpMatTablet.Database.Services
{
    public partial class DatabaseService : IDatabaseService
    {
        private const string FILE_NAME = "JumpMatTablet.db3";

        private SQLiteConnection m_connection;

        const string BOOLEAN_VALUE_TRUE = "t";
        const string BOOLEAN_VALUE_FALSE = "f";

        const string NAME_VALUE_PAIR_DATABASE_VERSION = "DatabaseVersion";

        const string NAME_VALUE_PAIR_ADMIN_USER = "DatabaseAdminUser";
        const string NAME_VALUE_PAIR_JUMP_MAT_TYPE = "DatabaseJumpMatType";
        const string NAME_VALUE_PAIR_PAIRED_DEVICE_NAME = "DatabasePairedDeviceName";

        public DatabaseService()
        {
            // Create SQLite connection
            m_connection = DependencyService.Get<ISQLite>().GetConnection(FILE_NAME);

            // Create all tables
            CreateTables();

            // The version row is written only on first start; later starts read it and leave it
            // unchanged.
            int current_version = 0;
            if (!ReadNameValuePair(NAME_VALUE_PAIR_DATABASE_VERSION, ref current_version))
            {
                current_version = 20180115;
                CreateNameValuePair(NAME_VALUE_PAIR_DATABASE_VERSION, current_version.ToString());
            }
        }

        /// <summary>
        /// The finalizer closes the connection only if one was obtained, so a failed open does not
        /// throw here.
        /// </summary>
        ~DatabaseService()
        {
            if (HasConnection)
            {
                m_connection.Close();
                m_connection = null;
            }

        }

        private bool HasConnection
        {
            get {  return (null != m_connection); }
        }

        private string BoolToString(bool value)
        {
            return (value ? BOOLEAN_VALUE_TRUE : BOOLEAN_VALUE_FALSE);
        }


        #region ------------------- Table Operations ---------------------------

        private void CreateTables()
        {
            CreateNameValuePairTable();
            CreateAthleteTable();
            CreateTestTable();
            CreateJumpTable();
        }

        private void CreateAthleteTable()
        {
            m_connection.CreateTable<Athlete>();
        }

        private void CreateTestTable()
        {
            m_connection.CreateTable<Test>();
        }

        private void CreateJumpTable()
        {
            m_connection.CreateTable<Jump>();
        }

        private void CreateNameValuePairTable()
        {
            m_connection.CreateTable<NameValuePair>();
        }

        /// <summary>
        /// Jumps go first, then tests, then athletes, so child rows are never left pointing at
        /// dropped parents.
        /// </summary>
        private void DropTables()
        {
            DropJumpTable();
            DropTestTable();
            DropAthleteTable();
            DropNameValuePairTable();
        }

        private void DropAthleteTable()
        {
            m_connection.DropTable<Athlete>();
        }

        private void DropTestTable()
        {
            m_connection.DropTable<Test>();
        }

        private void DropJumpTable()
        {
            m_connection.DropTable<Jump>();
        }

        private void DropNameValuePairTable()
        {
            m_connection.DropTable<NameValuePair>();
        }



        #endregion

        #region ------------------- Athlete Operations ---------------------------

        private Athlete GetAthlete(int id)
        {
            Athlete returned_value = new Athlete();
            if (HasConnection)
            {
                // Exactly one match is required; zero or several return an empty Athlete whose
                // IsValid is false.
                var item = m_connection.Table<Athlete>().Where(x => x.Id == id);
                if (1 == item.Count())
                {
                    returned_value = item.First();
                }
            }

            return returned_value;
        }

        private System.Collections.Generic.IEnumerable<Athlete> GetAthletes()
        {
            System.Collections.Generic.IEnumerable<Athlete> returned_value = null;
            if (HasConnection)
            {
                // The query is lazy, so it runs when enumerated; callers that delete while
                // iterating see a live table.
                returned_value = m_connection.Table<Athlete>();
            }
            else
            {
                returned_value = new System.Collections.Generic.List<Athlete>();
            }
            return returned_value;
        }

        private Athlete GetAthleteByName(string name)
        {
            Athlete returned_value = new Athlete();
            if (HasConnection)
            {
                var item = m_connection.Table<Athlete>().Where(x => x.Name == name);
                if (1 == item.Count())
                {
                    returned_value = item.First();
                }
            }

            return returned_value;
        }

        private bool GetAdminId(ref int id)
        {
            return ReadNameValuePair(NAME_VALUE_PAIR_ADMIN_USER, ref id);
        }

        /// <summary>
        /// Nothing is deleted unless an admin id is stored. The admin keeps the account but loses
        /// all tests, and the loop stops at the first failed delete, leaving later athletes in
        /// place.
        /// </summary>
        private bool DeleteAllAthletes()
        {
            bool returned_value = false;
            if (HasConnection)
            {
                // Only proceed when an admin account exists
                int admin_id = 0;
                if (GetAdminId(ref admin_id))
                {
                    // Get all the athletes, go through them one by one, delete the non-admin ones
                    var allAthletes = GetAthletes();
                    returned_value = true;
                    foreach (Athlete athlete in allAthletes)
                    {
                        if (athlete.Id != admin_id)
                        {
                            if (!DeleteAthlete(athlete.Id))
                            {
                                returned_value = false;
                                break;
                            }
                        }
                        else
                        {
                            DeleteAllTestsForAthlete(athlete.Id);
                        }
                    }
                }
            }

            return returned_value;
        }


        #endregion

        #region ------------------- Tests Operations ---------------------------

        private Test GetTest(int id)
        {
            Test returned_value = new Test();
            if (HasConnection)
            {
                var item = m_connection.Table<Test>().Where(x => x.Id == id);
                if (1 == item.Count())
                {
                    returned_value = item.First();
                }
            }

            return returned_value;
        }

        private Jump GetJump(int id)
        {
            Jump returned_value = new Jump();
            if (HasConnection)
            {
                var item = m_connection.Table<Jump>().Where(x => x.Id == id);
                if (1 == item.Count())
                {
                    returned_value = item.First();
                }
            }

            return returned_value;
        }

        private Test GetTestByAthleteAndDatetime(int athlete_id, DateTime datetime)
        {
            Test returned_value = new Test();
            if (HasConnection)
            {
                // Received must match to the stored precision, so a DateTime rebuilt with lost
                // ticks finds nothing.
                var item = m_connection.Table<Test>().Where(t => t.AthleteId == athlete_id && t.Received == datetime);
                if (1 == item.Count())
                {
                    returned_value = item.First();
                }
            }

            return returned_value;
        }

        private System.Collections.Generic.IEnumerable<Test> GetTestsForAthlete(int type, int athlete_id)
        {
            System.Collections.Generic.IEnumerable<Test> returned_value = null;
            
            if (HasConnection)
            {
                // A type of 0 or less means every type for the athlete.
                if(type > 0)
                    returned_value = m_connection.Table<Test>().Where(t => t.AthleteId == athlete_id && t.Type == type);
                else
                    returned_value = m_connection.Table<Test>().Where(t => t.AthleteId == athlete_id);
            }
            else
            {
                returned_value = new System.Collections.Generic.List<Test>();
            }

            return returned_value;
        }

        private System.Collections.Generic.IEnumerable<Jump> GetJumpsForTest(int test_id)
        {
            System.Collections.Generic.IEnumerable<Jump> returned_value = null;
            if (HasConnection)
            {
                returned_value = m_connection.Table<Jump>().Where(j => j.TestId == test_id);
            }
            else
            {
                returned_value = new System.Collections.Generic.List<Jump>();
            }

            return returned_value;
        }

        #endregion

        #region ------------------- NameValuePair Operations ---------------------------


        private NameValuePair GetNameValuePair(string name)
        {
            NameValuePair returned_value = new NameValuePair();

            if (HasConnection)
            {
                var item = m_connection.Table<NameValuePair>().Where(x => x.Name == name);
                if (1 == item.Count())
                {
                    returned_value = item.First();
                }
            }

            return returned_value;
        }



        /// <summary>
        /// Only the exact strings "t" and "f" parse; anything else returns false and leaves
        /// converted_value untouched.
        /// </summary>
        private bool StringToBool(string value, ref bool converted_value)
        {
            bool success = false;
            if(0 == string.Compare(value, BOOLEAN_VALUE_TRUE, System.StringComparison.Ordinal))
            {
                converted_value = true;
                success = true;
            }
            else if(0 == string.Compare(value, BOOLEAN_VALUE_FALSE, System.StringComparison.Ordinal))
            {
                converted_value = false;
                success = true;
            }

            return success;
        }

        #endregion

        #region ---------------------- Public Functions -------------------------


        /// <summary>
        /// Simple method to create a name value pair.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successfull, otherwise false.</returns>
        public bool CreateNameValuePair(string name, string value)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                // Creation never overwrites: if the name already exists this returns false without
                // changing the stored value.
                if (false == GetNameValuePair(name).isValid)
                {
                    returned_value = (0 < m_connection.Insert(new NameValuePair { Name = name, Value = value }));
                }
            }

            return returned_value;
        }

        /// <summary>
        /// Simple method to create or update aname value pair.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successfull, otherwise false.</returns>
        public bool CreateOrUpdateNameValuePair(string name, string value)
        {
            bool returned_value = false;
            string tempv = string.Empty;
            // The read only decides between update and create; the value it reads is discarded.
            if (ReadNameValuePair(name, ref tempv))
            {
                returned_value = UpdateNameValuePair(name, value);
            }
            else
            {
                returned_value = CreateNameValuePair(name, value);
            }

            return returned_value;
        }


        /// <summary>
        /// Simple method to delete a NameValuePair with the associated ID
        /// </summary>
        /// <param name="name"></param>
        /// <returns>True if succeesful, other wide false.</returns>
        public bool DeleteNameValuePair(string name)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                NameValuePair pair = GetNameValuePair(name);

                if (pair.isValid)
                {
                    returned_value = (0 < m_connection.Delete(pair));
                }
            }

            return returned_value;
        }

        /// <summary>
        /// Simple method to read a value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool ReadNameValuePair(string name, ref string value)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                NameValuePair pair = GetNameValuePair(name);
                if (pair.isValid)
                {
                    value = pair.Value;
                    returned_value = true;
                }
            }

            return returned_value;
        }

        /// <summary>
        /// Simple method to update the value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True based on if the value was updated, otherwise false.</returns>
        public bool UpdateNameValuePair(string name, string value)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                NameValuePair pair = GetNameValuePair(name);
                // Writing the same value again returns false, so a false result here does not
                // always mean a failure.
                if (pair.isValid && string.Compare(value, pair.Value, System.StringComparison.Ordinal) != 0)
                {
                    pair.Value = value;
                    returned_value = (0 < m_connection.Update(pair));
                }
            }

            return returned_value;
        }



        /// <summary>
        /// Simple method to create a name value pair based on a bool.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successfull, otherwise false.</returns>
        public bool CreateNameValuePair(string name, bool value)
        {
            return CreateNameValuePair(name, BoolToString(value));
        }

        /// <summary>
        /// Simple method to create or update a Boolean value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successfull, otherwise false.</returns>
        public bool CreateOrUpdateNameValuePair(string name, bool value)
        {
            return CreateOrUpdateNameValuePair(name, BoolToString(value));
        }


        /// <summary>
        /// Simple method to read a Boolean value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if name value pair was read succeesfully, otherwise false.</returns>
        public bool ReadNameValuePair(string name, ref bool value)
        {
            string temp_value = string.Empty;
            bool returned_value = ReadNameValuePair(name, ref temp_value);
            if (returned_value)
            {
                returned_value = StringToBool(temp_value, ref value);
            }

            return returned_value;
        }


        /// <summary>
        /// Simple method to create or update a Integer value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successfull, otherwise false.</returns>
        public bool CreateOrUpdateNameValuePair(string name, int value)
        {
            return CreateOrUpdateNameValuePair(name, value.ToString());
        }


        /// <summary>
        /// Simple method to read a Integer value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if name value pair was read succeesfully, otherwise false.</returns>
        public bool ReadNameValuePair(string name, ref int value)
        {
            string temp_value = string.Empty;
            bool returned_value = ReadNameValuePair(name, ref temp_value);
            if (returned_value)
            {
                // On a parse failure TryParse sets value to 0 even though false is returned.
                returned_value = int.TryParse(temp_value, out value);
            }

            return returned_value;
        }



        /// <summary>
        /// Simple method to create or update a Double value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if successful, other wide false.</returns>
        public bool CreateOrUpdateNameValuePair(string name, double value)
        {
            // value.ToString() uses the current culture, and double.TryParse reads it back the
            // same way; changing the device culture between write and read can break the round
            // trip.
            return CreateOrUpdateNameValuePair(name, value.ToString());
        }


        /// <summary>
        /// Simple method to read a Double value for a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if name value pair was read succeesfully, otherwise false.</returns>
        public bool ReadNameValuePair(string name, ref double value)
        {
            string temp_value = string.Empty;
            bool returned_value = ReadNameValuePair(name, ref temp_value);
            if (returned_value)
            {
                returned_value = double.TryParse(temp_value, out value);
            }

            return returned_value;
        }


        /// <summary>
        /// Delete all name value pair data.
        /// </summary>
        /// <returns>True if success, false if failed.</returns>
        public bool DeleteAllNameValuePairData()
        {
            bool returned_value = false;

            if (HasConnection)
            {
                // Dropping and recreating removes every setting at once, including the admin id,
                // mat type, paired device and database version.
                DropNameValuePairTable();
                CreateNameValuePairTable();
                returned_value = true;
            }

            return returned_value;
        }


        //-----------------------------------------------
        //
        //      ATHLETE
        //
        //-----------------------------------------------

        /// <summary>
        /// Create a new athlete record
        /// </summary>
        /// <param name="name">Athlete's name</param>
        /// <param name="pin">Athlete's PIN</param>
        /// <param name="weight">Athlete's weight</param>
        /// <returns></returns>
        public bool CreateAthlete(string name, string pin, double weight)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                // A duplicate name makes SQLite throw on the unique index rather than return 0.
                returned_value = (0 < m_connection.Insert(new Athlete { Name = name, Pin = pin, Weight = weight }));
            }


            return returned_value;
        }


        /// <summary>
        /// Read athlete using the ID as the primary key!!!
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="weight"></param>
        /// <returns></returns>
        public bool ReadAthlete(int id, ref string name, ref double weight)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                Athlete athlete = GetAthlete(id);

                if (athlete.IsValid)
                {
                    name = athlete.Name;
                    weight = athlete.Weight;

                    returned_value = true;
                }
            }

            return returned_value;
        }


        /// <summary>
        /// Does this athlete name exist
        /// </summary>
        /// <param name="name"></param>
        /// <returns>True if exists, otherwise false.</returns>
        public bool HasAthleteName(string name)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                Athlete athlete = GetAthleteByName(name);
                if(athlete.IsValid)
                {
                    returned_value = true;
                }
            }

            return returned_value;
        }

        /// <summary>
        /// Property that shows the number of Athletes
        /// </summary>
        public int AthleteCount
        {
            get
            {
                int returned_value = 0;
                if (HasConnection)
                {
                    returned_value = m_connection.Table<Athlete>().Count();
                }

                return returned_value;
            }
        }


        /// <summary>
        /// Verify an athlete account
        /// </summary>
        /// <param name="name"></param>
        /// <param name="pin"></param>
        /// <param name="id"></param>
        /// <param name="weight"></param>
        /// <returns>True if verified, otherwise false.</returns>
        public bool VerifyAthlete(string name, string pin, ref int id, ref double weight)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                Athlete athlete = GetAthleteByName(name);
                if (athlete.IsValid)
                {
                    // The PIN is compared with an ordinal, case-sensitive match; id and weight are
                    // left as passed in when verification fails.
                    if (0 == string.Compare(athlete.Pin, pin, System.StringComparison.Ordinal))
                    {
                        id = athlete.Id;
                        weight = athlete.Weight;
                        returned_value = true;
                    }
                }
            }

            return returned_value;
        }


        /// <summary>
        /// Update an athlete account
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="weight"></param>
        /// <returns></returns>
        public bool UpdateAthlete(int id, string name, double weight)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                Athlete athlete = GetAthlete(id);

                if (athlete.IsValid)
                {
                    // Object.Equals on two doubles compares by value, so an unchanged name and
                    // weight skip the write and return false.
                    if (0 != string.Compare(name, athlete.Name, System.StringComparison.Ordinal) || !Object.Equals(weight, athlete.Weight))
                    {
                        athlete.Name = name;
                        athlete.Weight = weight;
                        returned_value = (0 < m_connection.Update(athlete));
                    }
                }
            }

            return returned_value;
        }


        /// <summary>
        /// Delete an athlete account with the given Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteAthlete(int id)
        {
            bool returned_value = false;


            if (HasConnection)
            {
                Athlete athlete = GetAthlete(id);
                int admin_id = 0;
                // The admin athlete can never be deleted here, and nothing is deleted while no
                // admin id is stored.
                if (athlete.IsValid && GetAdminId(ref admin_id) && athlete.Id != admin_id)
                {
                    // First delete all associated test records
                    DeleteAllTestsForAthlete(id);

                    // Delete the athlete
                    returned_value = (0 < m_connection.Delete(athlete));
                }
            }

            return returned_value;
        }



        /// <summary>
        /// Gets a list of athletes.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Athlete> ReadAthletes()
        {
            return GetAthletes();
        }


        /// <summary>
        /// Delete all athlete accounts (except the admin account).
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllAthleteData()
        {
            bool returned_value = false;

            if (HasConnection)
            {
                // The result of the delete is ignored, so this reports true whenever a connection
                // exists even if some athletes were kept.
                DeleteAllAthletes();
                returned_value = true;
            }

            return returned_value;
        }





        //-----------------------------------------------------
        //
        //      ADMIN ACCOUNT
        //
        //-----------------------------------------------------




        


        /// <summary>
        /// Check to see if an admin account exists
        /// </summary>
        /// <returns></returns>
        public bool HasAdmin()
        {
            int admin_id = 0;
            return ReadNameValuePair(NAME_VALUE_PAIR_ADMIN_USER, ref admin_id);
        }


        /// <summary>
        /// Set the admin account
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool SetAdminAccount(int id)
        {
            bool returned_value = false;

            // The admin can only be set once; later calls return false and keep the first id.
            if(!HasAdmin())
            {
                returned_value = CreateOrUpdateNameValuePair(NAME_VALUE_PAIR_ADMIN_USER, id);
            }

            return returned_value;
        }


        /// <summary>
        /// Check to see if the athlete id is the admin account id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsAdminAccount(int id)
        {
            bool returned_value = false;

            int admin_id = 0;
            if(GetAdminId(ref admin_id))
            {
                returned_value = (admin_id == id);
            }

            return returned_value;
        }





        //-----------------------------------------------
        // JUMP MAT TYPE
        //-----------------------------------------------




        /// <summary>
        /// Sets the jump mat type.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool SetJumpMatType(int id)
        {
            return CreateOrUpdateNameValuePair(NAME_VALUE_PAIR_JUMP_MAT_TYPE, id);
        }


        /// <summary>
        /// Gets the jump mat type.
        /// </summary>
        public int JumpMatType
        {
            get
            {
                int returned_value = 0;
                // When no mat type is stored, or it does not parse, this reads as 0.
                ReadNameValuePair(NAME_VALUE_PAIR_JUMP_MAT_TYPE, ref returned_value);
                return returned_value;
            }
        }






        //-----------------------------------------------
        //
        //      PAIRED DEVICE NAME
        //
        //-----------------------------------------------



        /// <summary>
        /// Sets the device name the tablet is paired to.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public bool SetPairedDeviceName(string deviceName)
        {
            return CreateOrUpdateNameValuePair(NAME_VALUE_PAIR_PAIRED_DEVICE_NAME, deviceName);
        }


        /// <summary>
        /// Gets the device name that was paired.
        /// </summary>
        public string PairedDeviceName
        {
            get 
            {
                string returned_value = string.Empty;
                // When no device is stored, this reads as an empty string.
                ReadNameValuePair(NAME_VALUE_PAIR_PAIRED_DEVICE_NAME, ref returned_value);
                return returned_value;
            }
        }




        //-----------------------------------------------
        //
        //      TESTs
        //
        //-----------------------------------------------

        /// <summary>
        /// Create a new test record
        /// </summary>
        /// <param name="athlete_id">FK to athlete</param>
        /// <param name="received">Datetime; when the test was created</param>
        /// <param name="type">Type of test: 1 - CMJ, 2 - Drop Jump</param>
        /// <param name="weight">Athlete's weight at the time of the test</param>
        /// <returns></returns>
        public bool CreateTest(int athlete_id, DateTime received, int type, double weight)
        {
            // Height and attributes default to 0 in this short form.
            return CreateTest(athlete_id, 0, received, type, weight, 0);
        }


        /// <summary>
        /// Create a new test
        /// </summary>
        /// <param name="athlete_id"></param>
        /// <param name="height"></param>
        /// <param name="received"></param>
        /// <param name="type">1: CMJ, 2: Drop Jump</param>
        /// <param name="weight"></param>
        /// <param name="attributes">Attributes for experimental studies</param>
        /// <returns></returns>
        public bool CreateTest(int athlete_id, double height, DateTime received, int type, double weight, int attributes)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                returned_value = (0 < m_connection.Insert(new Test
                {
                    AthleteId = athlete_id,
                    Height = height,
                    Received = received,
                    Type = type,
                    Weight = weight,
                    Attributes = attributes
                }));
            }

            return returned_value;
        }


        /// <summary>
        /// Delete a test with the associated id; PRIMARY KEY
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteTest(int id)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                Test test = GetTest(id);
                if (test.IsValid)
                {
                    // Jumps are deleted before their test; a failed jump delete is not reported
                    // and the test is still removed.
                    var jumps = GetJumpsForTest(id);

                    // Delete jumps for this test
                    foreach (Jump jump in jumps)
                    {
                        DeleteJump(jump.Id);
                    }

                    // Delete this test
                    returned_value = (0 < m_connection.Delete(test));
                }
            }

            return returned_value;
        }


        /// <summary>
        /// Gets a test the has the same datetime as specified.
        /// </summary>
        /// <param name="athlete_id"></param>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public Test ReadTestForAthleteAtDatetime(int athlete_id, DateTime datetime)
        {
            return GetTestByAthleteAndDatetime(athlete_id, datetime);
        }


        /// <summary>
        /// Get a list of tests for the given athlete.
        /// </summary>
        /// <param name="athlete_id"></param>
        /// <returns></returns>
        public IEnumerable<Test> ReadTestsForAthlete(int athlete_id)
        {
            return ReadTestsOfTypeForAthlete(0, athlete_id);
        }

        /// <summary>
        /// Get a list of tests for the given athlete.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="athlete_id"></param>
        /// <returns></returns>
        public IEnumerable<Test> ReadTestsOfTypeForAthlete(int type, int athlete_id)
        {
            return GetTestsForAthlete(type, athlete_id);
        }


        /// <summary>
        /// Delete all tests for the given athlete.
        /// </summary>
        /// <param name="athlete_id"></param>
        /// <returns></returns>
        public bool DeleteAllTestsForAthlete(int athlete_id)
        {
            bool returned_value = false;

            // Get all tests for this athlete
            if (HasConnection)
            {
                // DeleteTest is called while this lazy query is enumerated, so each test is
                // deleted as it is read.
                var tests = ReadTestsForAthlete(athlete_id);

                // Delete each test
                foreach (Test test in tests)
                {
                    DeleteTest(test.Id);
                }

                // Returns true whenever a connection exists, whatever the individual deletes
                // returned.
                returned_value = true;
            }

            return returned_value;
        }




        //-----------------------------------------------
        //
        //      JUMPs
        //
        //-----------------------------------------------


        /// <summary>
        /// Create a new jump record
        /// </summary>
        /// <param name="test_id">FK to test</param>
        /// <param name="contact_time">microseconds!</param>
        /// <param name="flight_time">microseconds!</param>
        /// <returns></returns>
        public bool CreateJump(int test_id, int test_index, int contact_time, int flight_time)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                // TestId is not checked against the Test table, so a jump can be stored for a test
                // that does not exist.
                returned_value = (0 < m_connection.Insert(new Jump
                {
                    TestId = test_id,
                    TestIndex = test_index,
                    ContactTime = contact_time,
                    FlightTime = flight_time
                }));
            }

            return returned_value;
        }


        /// <summary>
        /// Delete a jump with the given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteJump(int id)
        {
            bool returned_value = false;

            if (HasConnection)
            {
                Jump jump = GetJump(id);
                if (jump.IsValid)
                {
                    returned_value = (0 < m_connection.Delete(jump));
                }
            }

            return returned_value;
        }



        /// <summary>
        /// Get a list of jumps for the given test
        /// </summary>
        /// <param name="test_id"></param>
        /// <returns></returns>
        public IEnumerable<Jump> ReadJumpsForTest(int test_id)
        {
            return GetJumpsForTest(test_id);
        }


        /// <summary>
        /// Gets all jumps for a list of tests.
        /// </summary>
        /// <param name="test_ids"></param>
        /// <returns></returns>
        public IEnumerable<Jump> ReadJumpsForTests(IEnumerable<int> test_ids)
        {
            return GetJumpsForTests(test_ids);
        }





        //-----------------------------------------------------
        //
        //      GENERAL INFORMATION
        //
        //-----------------------------------------------------

        /// <summary>
        /// Records of data on tests
        /// </summary>
        public int TestCount
        {
            get
            {
                int returned_value = 0;
                
                if (HasConnection)
                {
                    returned_value = m_connection.Table<Test>().Count();
                }

                return returned_value;
            }
        }

        /// <summary>
        /// Records of data on jumps
        /// </summary>
        public int JumpCount
        {
            get
            {
                int returned_value = 0;
                if (HasConnection)
                {
                    returned_value = m_connection.Table<Jump>().Count();
                }

                return returned_value;
            }
        }




        #endregion


    }

}
