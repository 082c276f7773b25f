/*
 * Runs the BestPractice and PracticeMgtSystem queries against the SQL Server that StandIns starts.
 * StandIns.Practice reloads practice.sql before each test, with extra T-SQL where a test needs
 * more rows. Each test reads back a DataTable and compares one column, through Column, with the
 * values expected from the loaded rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using com.selmelin;
using Xunit;

namespace GaltaNor.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so tests sharing this collection
    /// never reload the shared database under each other.
    /// </summary>
    [Collection("stand-ins")]
    public class PracticeDatabaseTests
    {
        /// <summary>
        /// Midnight today: DATEDIFF counts whole days since day 0, and DATEADD adds them back to
        /// day 0, dropping the time of day.
        /// </summary>
        const string Today = "DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE()))";

        class WrongPassword : BestPractice
        {
            public WrongPassword()
            {
                // With an x appended to connStr after the base constructor has run, the test below
                // expects the server to refuse the login.
                connStr += "x";
            }
        }

        static string[] Column(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void BestPracticeReadsTheRowsPutIn()
        {
            StandIns.Practice("DELETE FROM BPS_Appointments; DELETE FROM BPS_Sessions; DELETE FROM RECALLS;" +
                "INSERT INTO BPS_Appointments VALUES (1, 'DRC', 'Ann Lee', " + Today + ", 0, 900, 'Standard', 'Waiting', 1, 0);" +
                "INSERT INTO BPS_Sessions VALUES ('DRC', 'Monday', 28800, 61200), ('', 'Monday', 0, 0);" +
                "INSERT INTO RECALLS VALUES (2, 'Blood test', '2020-01-01 00:00:00'), (1, 'Annual check', '2999-01-01 00:00:00');");
            BestPractice bp = new BestPractice();

            Assert.Equal(new[] { "DRC" }, Column(bp.getLatenessDetails(), "Provider"));
            Assert.Equal(new[] { "DRC" }, Column(bp.getSessionDetails(), "Provider"));
            Assert.Equal(new[] { "0400000002" }, Column(bp.getRecallDetails(), "MobilePhone"));
        }

        [Fact]
        public void WrongPasswordEndsInSqlException()
        {
            StandIns.Practice();
            // 18456 is SQL Server's error number for a failed login, and the SqlException must
            // reach the caller of getSessionDetails.
            Assert.Equal(18456, Assert.Throws<SqlException>(() => new WrongPassword().getSessionDetails()).Number);
        }

        [Fact]
        public void NotifyBindsEachLateRowAndJoinsTheResults()
        {
            StandIns.Practice();
            BestPractice bp = new BestPractice();
            DataTable lates = bp.getLatenessDetails();

            Assert.Equal(new[] { "DRA", "DRB" }, Column(lates, "Provider").OrderBy(p => p));
            Assert.Equal(new[] { "Bob Ng", "Dee Fox" }, Column(bp.getNotifyDetails(lates), "Patient").OrderBy(p => p));
            // Clone copies the columns but no rows, so an empty input must give an empty result.
            Assert.Empty(bp.getNotifyDetails(lates.Clone()).Rows);
            DataTable noDate = lates.Clone();
            // A late row whose second column is DBNull must also bring back no rows.
            noDate.Rows.Add("DRA", DBNull.Value, 0);
            Assert.Empty(bp.getNotifyDetails(noDate).Rows);
        }

        [Fact]
        public void PracticeMgtSystemRunsTheDefaultQueries()
        {
            // The test expects getAppointments below to leave out both rows: today's for DRC, and
            // yesterday's for DRA.
            StandIns.Practice("INSERT INTO BPS_Appointments VALUES (5, 'DRC', 'Eve Day', " + Today + ", 0, 900, 'Standard', 'Booked', 0, 0)," +
                " (6, 'DRA', 'Fay Orr', DATEADD(dd, -1, " + Today + "), 0, 900, 'Standard', 'Booked', 0, 0);");
            PracticeMgtSystem pms = new PracticeMgtSystem();

            // GetTimeNow must fall between two clock reads taken before and after it, in whole
            // seconds since midnight.
            int before = (int)DateTime.Now.TimeOfDay.TotalSeconds;
            int timeNow = pms.GetTimeNow();
            Assert.InRange(timeNow, before, (int)DateTime.Now.TimeOfDay.TotalSeconds);
            // 86399 is 24 × 3600 − 1, the last second of the day.
            Assert.Equal(86399, pms.GetSessionEnd());
            Assert.Equal(new[] { "DRA", "DRA", "DRB", "DRB" }, Column(pms.getAppointments("DRA,DRB"), "Provider"));
        }
    }
}
