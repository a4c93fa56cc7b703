/*
 * Contract for the tablet's local SQLite store of name-value settings, athletes, their tests and
 * each test's jumps. Typed setting methods convert to and from text, so a value must be read back
 * with a compatible type. Deletes cascade by hand from athlete to tests to jumps, and athlete
 * deletes skip the athlete stored as admin.
 */
using System;
using System.Collections.Generic;
using JumpMatTablet.Database.Models;

namespace JumpMatTablet.Database.Services
{
    public interface IDatabaseService
    {

        //-----------------------------------------------------
        //
        //      NAME VALUE PAIRS
        //
        //-----------------------------------------------------


        bool CreateNameValuePair(string name, string value);    
        /// <summary>
        /// Reads first to pick update or insert; an update with an unchanged value returns false.
        /// </summary>
        bool CreateOrUpdateNameValuePair(string name, string value);
        bool DeleteNameValuePair(string name); 
        bool ReadNameValuePair(string name, ref string value);      
        bool UpdateNameValuePair(string name, string value);    
        bool CreateNameValuePair(string name, bool value);
        bool CreateOrUpdateNameValuePair(string name, bool value);
        /// <summary>
        /// Only the two single-letter codes written by the bool overloads parse; other text returns
        /// false.
        /// </summary>
        bool ReadNameValuePair(string name, ref bool value);
        bool CreateOrUpdateNameValuePair(string name, int value);
        /// <summary>
        /// A stored text that fails int.TryParse sets value to 0 and returns false.
        /// </summary>
        bool ReadNameValuePair(string name, ref int value);
        bool CreateOrUpdateNameValuePair(string name, double value);
        bool ReadNameValuePair(string name, ref double value);
        /// <summary>
        /// Drops and recreates the table, clearing the admin id, after which DeleteAthlete refuses
        /// every athlete.
        /// </summary>
        bool DeleteAllNameValuePairData();


        //-----------------------------------------------
        //
        //      ATHLETE
        //
        //-----------------------------------------------


        bool CreateAthlete(string name, string pin, double weight);
        bool ReadAthlete(int id, ref string name, ref double weight);
        bool HasAthleteName(string name);
        int AthleteCount { get; }
        bool VerifyAthlete(string name, string pin, ref int id, ref double weight); 
        bool UpdateAthlete(int id, string name, double weight); 
        /// <summary>
        /// Refused for the admin athlete or when no admin is set; otherwise the athlete's tests and
        /// jumps go first.
        /// </summary>
        bool DeleteAthlete(int id);


        //-----------------------------------------------
        //
        //      ADMIN ACCOUNT
        //
        //-----------------------------------------------

        bool HasAdmin();
        /// <summary>
        /// Writes only when no admin is stored, so later calls return false and keep the first id.
        /// </summary>
        bool SetAdminAccount(int id);
        bool IsAdminAccount(int id);


        //-----------------------------------------------
        //
        //      Jump Mat Type
        //
        //-----------------------------------------------

        bool SetJumpMatType(int id);
        int JumpMatType { get; }

        //-----------------------------------------------
        //
        //      PAIRED DEVICE NAME
        //
        //-----------------------------------------------
        bool SetPairedDeviceName(string deviceName);
        string PairedDeviceName { get; }



        //-----------------------------------------------
        //
        //      EXPANDABLE ROWS
        //
        //-----------------------------------------------

        IEnumerable<Athlete> ReadAthletes();

        /// <summary>
        /// Returns true with any connection, even if a delete failed.
        /// </summary>
        bool DeleteAllAthleteData();


        //-----------------------------------------------
        //
        //      TESTs
        //
        //-----------------------------------------------

        bool CreateTest(int athlete_id, DateTime received, int type, double weight);
        bool CreateTest(int athlete_id, double height, DateTime received, int type, double weight, int attributes);
        bool DeleteTest(int id);
        /// <summary>
        /// Needs exactly one test with that Received value; otherwise returns a new Test whose
        /// IsValid is false.
        /// </summary>
        Test ReadTestForAthleteAtDatetime(int athlete_id, DateTime datetime);

        IEnumerable<Test> ReadTestsForAthlete(int athlete_id);
        /// <summary>
        /// A type of 0 or less matches every type.
        /// </summary>
        IEnumerable<Test> ReadTestsOfTypeForAthlete(int type, int athlete_id);

        bool DeleteAllTestsForAthlete(int athlete_id);


        //-----------------------------------------------
        //
        //      JUMPs
        //
        //-----------------------------------------------

        bool CreateJump(int test_id, int test_index, int contact_time, int flight_time);
        bool DeleteJump(int id);
        IEnumerable<Jump> ReadJumpsForTest(int test_id);
        IEnumerable<Jump> ReadJumpsForTests(IEnumerable<int> test_ids);


        int TestCount { get; }
        int JumpCount { get; }
    }
}
