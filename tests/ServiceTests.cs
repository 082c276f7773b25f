/*
 * Drives hlsvc through Host, as its service host would. StandIns reloads the practice database and
 * starts a ClinicApi at the configured URL, whose Posts lists what the service sent it. On Start
 * the service posts agent_start, unless the API reports a newer agent version; in that case it
 * runs the updater and stops. The timer handlers, fired by name, post the lateness rows and the
 * daily session, type and status rows.
 */
using System.IO;
using System.Linq;
using com.selmelin;
using com.selmelin.Properties;
using com.selmelin.stubs;
using Xunit;

namespace GaltaNor.Tests
{
    [Collection("stand-ins")]
    public class ServiceTests
    {
        /// <summary>
        /// Seconds since midnight on the server; for example, 14:05:30 gives 50400 + 300 + 30 =
        /// 50730.
        /// </summary>
        const string TimeNow = "(3600 * DATEPART(hour,GETDATE()) + 60 * DATEPART(minute,GETDATE()) + DATEPART(second,GETDATE()))";

        [Fact]
        public void StartPostsAgentStart()
        {
            StandIns.Practice();
            using (ClinicApi api = StandIns.Api())
            {
                Host host = new Host();
                host.Start();
                // Halt also disposes daily_timer_initial, which OnStop leaves running.
                host.Halt();

                ClinicApi.Post start = api.Posts.Single(p => p.Method == "agent_start");
                Assert.Equal("/api/agent/139/1.0.0.0/agent_start", start.Path);
                Assert.Equal(Settings.Default.Credentials, start.Fields["credentials"]);
            }
        }

        [Fact]
        public void LatenessPollPostsTodaysAppointmentsOfTheApisProviders()
        {
            StandIns.Practice("INSERT INTO BPS_Appointments VALUES (5, 'DRC', 'Eve Day', DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE())), 0, 900, 'Standard', 'Booked', 0, 0)");
            using (ClinicApi api = StandIns.Api())
            {
                Host host = new Host();
                host.Fire("OnTimedEvent_Lateness");

                ClinicApi.Post appt = api.Posts.Single();
                Assert.Equal("appt", appt.Method);
                Assert.NotEmpty(appt.Fields["TimeNow"]);
                // Only rows for the API's providers DRA and DRB are sent, four in all. DRC's row
                // is left out, and the null at index 4 shows there is no fifth row.
                Assert.Equal(new[] { "DRA", "DRA", "DRB", "DRB", null }, Enumerable.Range(0, 5).Select(i => appt.Fields["appt[" + i + "][Provider]"]));
                Assert.Equal("Ann Lee", appt.Fields["appt[0][Patient]"]);

                // Moves every session's end to 3601 seconds before now, so the next poll is
                // expected to add no post.
                StandIns.Exec("UPDATE BPS_Sessions SET EndTime = " + TimeNow + " - 3601");
                host.Fire("OnTimedEvent_Lateness");
                Assert.Single(api.Posts);
            }
        }

        [Fact]
        public void DailyUpdatePostsEachRow()
        {
            StandIns.Practice();
            using (ClinicApi api = StandIns.Api())
            {
                new Host().Fire("OnTimedEvent_Daily");

                // Each session row goes out as its own sess post: 14 of them from practice.sql.
                Assert.Equal(14, api.Posts.Count(p => p.Method == "sess"));
                Assert.Equal(new[] { "Standard", "Long" }, api.Posts.Where(p => p.Method == "appttype").Select(p => p.Fields["TypeDescr"]));
                Assert.Equal(new[] { "Booked", "Waiting", "With doctor" }, api.Posts.Where(p => p.Method == "apptstatus").Select(p => p.Fields["StatusDescr"]));
            }
        }

        [Fact]
        public void NewerAgentAtTheApiRunsTheUpdaterAndStops()
        {
            StandIns.Practice();
            string dir = Path.GetDirectoryName(typeof(hlsvc).Assembly.Location);
            // The updater appends to its log, so an old file would leave earlier calls ahead of
            // this one.
            File.Delete(Path.Combine(dir, "GaltaNorUpdater.log"));
            using (ClinicApi api = StandIns.Api("1.0.1.0"))
            {
                Host host = new Host();
                host.Start();

                // Start returns with the service stopped, having posted nothing, not even
                // agent_start.
                Assert.True(host.Stopped);
                Assert.Equal("GaltaNorUpdater called with: " + Settings.Default.URL + "/download/139", File.ReadAllText(Path.Combine(dir, "GaltaNorUpdater.log")).Trim());
                Assert.Empty(api.Posts);
            }
        }
    }
}
