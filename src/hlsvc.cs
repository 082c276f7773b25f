/*
 * Runs a Windows service that reads clinic data through PracticeMgtSystem and posts it through
 * SelmeLin to the remote agent API. A polling timer sends today's appointments. A daily timer,
 * plus a one-shot timer 20 seconds after start, sends sessions, appointment types and statuses.
 * Every post response passes through APIReturnJSON.interpret, and a VersionException raised on
 * these paths stops the timers, downloads and runs an updater, then stops the service. Timer
 * callbacks run on thread pool threads, so ticks can overlap one another.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using System.Data;
using System.Timers;
using System.Net;
using System.Net.Security;
using System.Text.Json;
using System.Text.Json.JsonPath;
using System.Text.RegularExpressions;

using com.selmelin.Properties;

namespace com.selmelin
{
    public class hlsvc : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Shared by all timer callbacks; it holds the API base URL, which is built once at
        /// construction.
        /// </summary>
        private SelmeLin SelmeLin;
        private System.Timers.Timer lateness_timer;
        private System.Timers.Timer daily_timer_initial;
        private System.Timers.Timer daily_timer;
        PracticeMgtSystem pms;

        /// <summary>
        /// One day in milliseconds: 24 × 60 × 60 × 1000 = 86400000, used as the daily timer
        /// interval.
        /// </summary>
        private int one_day = 86400000;

        /// <summary>
        /// Set by doVersionUpgrade and never cleared, so later VersionExceptions from other timer
        /// threads are ignored.
        /// </summary>
        private bool agentUpgrade_in_progress = false;

        public hlsvc()
        {
            this.ServiceName = "GaltaNor";
            this.CanShutdown = true;
            this.CanStop = true;
            this.CanPauseAndContinue = true;
            this.AutoLog = true;

            // Constructing SelmeLin fixes the post URL and registers the certificate callback
            // before OnStart runs.
            this.SelmeLin = new SelmeLin();
            pms = new PracticeMgtSystem();
        }

        ///<summary>
        /// The Main Thread: This is where your Service is Run.
        ///</summary> 
        protected override void OnStart(string[] args)
        {
            try
            {
                this.lateness_timer = new System.Timers.Timer();
                this.lateness_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent_Lateness);
                // PollIntervalSeconds is converted to milliseconds, so the default of 60 gives a
                // 60000 ms tick.
                this.lateness_timer.Interval = 1000 * Settings.Default.PollIntervalSeconds;
                this.lateness_timer.Enabled = true;

                this.daily_timer = new System.Timers.Timer();
                this.daily_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent_Daily);
                // The first daily tick comes a full day after start, so daily_timer_initial below
                // covers the first upload.
                this.daily_timer.Interval = one_day;
                this.daily_timer.Enabled = true;

                this.daily_timer_initial = new System.Timers.Timer();
                this.daily_timer_initial.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent_DailyInitial);
                this.daily_timer_initial.Interval = 20000;
                // With AutoReset false this timer fires only once, 20000 ms after start.
                this.daily_timer_initial.AutoReset = false;
                this.daily_timer_initial.Enabled = true;


                EventWriter.Info("SelmeLin Agent version " + Assembly.GetExecutingAssembly().GetName().Version + " Started.");
                // The timers are already enabled here, so a VersionException from this notice
                // still reaches doVersionUpgrade, which stops them.
                this.SelmeLin.notify("agent_start");
            }
            catch (VersionException vex)
            {
                doVersionUpgrade(vex);
            }
            catch (Exception e)
            {
                EventWriter.Error(e.Message);
            }
        }

        protected override void OnStop()
        {
            try
            {
                // Disposing stops further Elapsed events from these two timers.
                this.lateness_timer.Dispose();
                this.daily_timer.Dispose();
            }
            catch (Exception e)
            {
                EventWriter.Error(e.Message);
            }
        }

        private void OnTimedEvent_Lateness(object source, ElapsedEventArgs e)
        {
            try
            {
                // Any exception other than VersionException is only logged, and the next tick
                // tries again.
                doAppointmentsUpdate();
            }
            catch (VersionException vex)
            {
                doVersionUpgrade(vex);
            }
            catch (Exception ex)
            {
                EventWriter.Error(ex.Message);
            }
        }

        private void OnTimedEvent_Daily(object source, ElapsedEventArgs e)
        {
            try
            {
                // These run in order; an exception from one update skips the ones after it until
                // the next tick.
                doSessionsUpdate();
                doApptTypesUpdate();
                doApptStatusUpdate();
            }
            catch (VersionException vex)
            {
                doVersionUpgrade(vex);
            }
            catch (Exception ex)
            {
                EventWriter.Error(ex.Message);
            }

        }

        /// <summary>
        /// Does the same three updates as the daily tick, once, shortly after start.
        /// </summary>
        private void OnTimedEvent_DailyInitial(object source, ElapsedEventArgs e)
        {
            try
            {
                doSessionsUpdate();
                doApptTypesUpdate();
                doApptStatusUpdate();
            }
            catch (VersionException vex)
            {
                doVersionUpgrade(vex);
            }
            catch (Exception ex)
            {
                EventWriter.Error(ex.Message);
            }

        }

        /// <summary>
        /// Posts today's appointments while the practice day is still running; the provider list is
        /// fetched from the server on every tick, even outside working hours.
        /// </summary>
        private void doAppointmentsUpdate()
        {

            EventWriter.Info("Get Appointments ");

            //Get the provider codes from SelmeLin so that you don't require a settings file to be changed with selmelin changes.
            string providerlist = this.SelmeLin.GetProviderList();
            int TimeNow = pms.GetTimeNow();

            int SessionEnd = pms.GetSessionEnd();
            // 3600 seconds is one hour: with SessionEnd 64800 (18:00), posting stops once TimeNow
            // reaches 68400 (19:00).
            if (TimeNow < (SessionEnd + 3600))    // only operate for an hour after the last session end
            {
                DataTable dt = pms.getAppointments(providerlist);
                // An empty result posts nothing; updateAppointments would also return without a
                // request.
                if (dt.Rows.Count > 0)
                    this.SelmeLin.updateAppointments(dt, TimeNow);
            }
        }
        private void doSessionsUpdate()
        {
            EventWriter.Info("Get Session Information");

            // Each row becomes its own post to the sess method through updateDetails.
            DataTable dt = pms.getSessionDetails();
            if(dt.Rows.Count > 0)
            {
                EventWriter.Info("Update Selmelin server with session information.");
                this.SelmeLin.updateDetails("sess", dt);
            }
        }
        private void doApptTypesUpdate()
        {
            EventWriter.Info("Get Appointment Types ");

            DataTable dt = pms.getApptTypes();
            if(dt.Rows.Count > 0)
            {
                this.SelmeLin.updateDetails("appttype", dt);
            }
        }
        private void doApptStatusUpdate()
        {
            EventWriter.Info("Get Appointment Status information");

            DataTable dt = pms.getApptStatus();
            if (dt.Rows.Count > 0)
                this.SelmeLin.updateDetails("apptstatus", dt);
        }
        /// <summary>
        /// Synchronized locks the instance, so two timer threads cannot both pass the flag check;
        /// the second waits and then returns at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void doVersionUpgrade(VersionException vex)
        {
            if (agentUpgrade_in_progress)
            {
                return;
            }
            else
            {
                agentUpgrade_in_progress = true;
                this.lateness_timer.Stop();
                this.daily_timer.Stop();   // Add this so the OnTimedEvent_Daily threads don't run and clash with the updater. Although quite unlikely.
                this.daily_timer_initial.Stop();
                // Blocks until the updater process exits, holding the lock for that whole time.
                this.SelmeLin.GetAndCallUpgrader(vex.ToVersion);
                Stop(); // Note on window service applications you cannot call exit it must be Stop() to free all the resources.
            }
        }
    }

    /// <summary>
    /// Client for the agent API; every request carries the configured credentials as a form field.
    /// </summary>
    public class SelmeLin
    {
        private string version;

        private string postURL;

        public SelmeLin()
        {
            version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The URL is the base, then /agent/, the ClinicID and the assembly version, so with
            // ClinicID 139 it ends in /agent/139/ followed by the version, and the server sees the
            // agent version on every call.
            postURL = Settings.Default.URL + "/agent/" + Settings.Default.ClinicID + "/" + version;

            // Registered on the process-wide ServicePointManager, so it affects every WebClient in
            // the service; a certificate is accepted only when validation found no policy errors.
            ServicePointManager.ServerCertificateValidationCallback += (se, cert, chain, sslerror) =>
            {
                return sslerror == SslPolicyErrors.None;
            };
        }

        public void updateDetails(string obj, DataTable dt)
        {
            // Rows are posted one at a time; a failed row is logged and the loop moves on, but a
            // VersionException is rethrown and ends the loop.
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    Post(obj, dr);
                }
                catch (VersionException vex)
                {
                    throw vex;
                }
                catch (Exception ex)
                {
                    EventWriter.Error("Exception during http Post of " + obj + " details, Text: " + ex.Message);
                }
            }
        }

        public void notify(string msg)
        {
            DataTable dt = new DataTable("postparameters");
            // The table has no columns, so only the credentials field is sent, to the method named
            // by msg.
            DataRow dr = dt.NewRow();

            Post(msg, dr);
        }

        public string GetProviderList()
        {
            DataTable dt = new DataTable("postparameters");
            DataRow dr = dt.NewRow();

            string res = Post("providerlist", dr);

            JsonParser parser = new JsonParser();
            // Expects JSON whose response member holds the list; that string is passed unchanged
            // to pms.getAppointments.
            object json = parser.Parse(res);
            JsonPathSelection jps = new JsonPathSelection(json);
            var nodes = jps.SelectNodes("response");  // Note we are selecting generic methods and so casting the return object to it's expected value.
            return (string)nodes[0].Value;
        }

        public string Post(string apimethod, DataRow dr)
        {
            using (var client = new WebClient())
            {
                // For example, apimethod providerlist posts to postURL/providerlist.
                var url = postURL + "/" + apimethod; 
                var values = new NameValueCollection();
                // Set first, so a row column named credentials would overwrite it.
                values["credentials"] = Settings.Default.Credentials;

                foreach (DataColumn dc in dr.Table.Columns)
                    values[dc.ColumnName] = dr[dc.ColumnName].ToString();

                var response = client.UploadValues(url, "POST", values);
                string resp_json = Encoding.Default.GetString(response);
                APIReturnJSON.interpret(resp_json);  //Throw a version exception if required.
                return resp_json;
            }
        }

        public string updateAppointments(DataTable dt, int TimeNow)
        {
            // An empty table returns an empty string without any request.
            if (dt.Rows.Count <= 0)
                return "";

            var url = postURL + "/appt";

            using (WebClient client = new WebClient())
            {
                NameValueCollection values = new NameValueCollection();
                values["credentials"] = Settings.Default.Credentials;

                // TimeNow is sent once for the whole batch, alongside the appointment rows.
                values["TimeNow"] = TimeNow.ToString();

                string columnName;
                int row = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    foreach (DataColumn dc in dr.Table.Columns)
                    {
                        columnName = Regex.Replace(dc.ColumnName, "\0", "");   // need to remove strange char which turns up in some columns
                        // All rows go in one POST with indexed keys: row 0's Provider column
                        // becomes appt[0][Provider], row 1's becomes appt[1][Provider], and so on.
                        values["appt[" + row + "][" + columnName + "]"] = dr[dc].ToString().Trim();
                    }
                    row++;
                }

                byte[] response = client.UploadValues(url, "POST", values);
                string resp_json = Encoding.Default.GetString(response);

                // The response is interpreted the same way as in Post before the JSON is returned.
                APIReturnJSON.interpret(resp_json);
                return resp_json;
            }
        }

        public void GetAndCallUpgrader(string targetVersion)
        {
            EventWriter.Info("In GetAndCallUpgrader()");

            // Downloads come from the base URL plus /download/ and the ClinicID; the updater is
            // fetched from that base and receives it as its argument.
            var url = Settings.Default.URL + "/download/" + Settings.Default.ClinicID;
            using (var client = new WebClient())
            {
                string upgrader_file = url + "/GaltaNorUpdaterExe";
                string Path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/";

                // The location for the upgrader MUST BE THE SAME DIRECTORY AS THE GALTANOR.
                string updater_file = Path + "GaltaNorUpdater.exe"; // So you can kill the existing one if it is running.

                //First kill any updater processes if they running for any reason (usually a repeated fault)
                Process[] processes = Process.GetProcessesByName("GaltaNorUpdater");
                // Every running process named GaltaNorUpdater is killed so that its file can be
                // replaced.
                for (int i = 0; i < processes.Length; i++)
                {
                    Process process = processes[i];
                    process.Kill();
                }

                // get a fresh updater executeable
                EventWriter.Info("Getting new updater ");
                // Downloading to a .download name first leaves the existing updater in place if
                // the download throws; Delete then Move swap in the new file, and File.Delete does
                // not throw when no file exists.
                client.DownloadFile(upgrader_file, updater_file + ".download");
                File.Delete(updater_file);
                File.Move(updater_file + ".download", updater_file);


                //set the arguments so that the updater runs on it's copy of the executeable.  Not running the possibly old agent file.
                ProcessStartInfo startinfo = new ProcessStartInfo();
                startinfo.CreateNoWindow = true;
                startinfo.UseShellExecute = false;
                startinfo.FileName = updater_file;
                startinfo.Arguments = url; // The only argument is the base URL for the clinic downloads.
                EventWriter.Info("Calling new updater: " + startinfo.FileName + " " + startinfo.Arguments);
                Process process_updater = Process.Start(startinfo);
                // The service waits here, with no timeout, until the updater finishes.
                process_updater.WaitForExit();
                process_updater.Close();
            }
        }
    }
}
