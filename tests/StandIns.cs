using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using com.selmelin;
using com.selmelin.Properties;
using com.selmelin.stubs;

namespace GaltaNor.Tests
{
    /// <summary>
    /// The stand-ins at the addresses in the tests' settings: one SQL Server stand-in for the run,
    /// which each test reloads with the practice database, and an API stand-in for each test.
    /// </summary>
    static class StandIns
    {
        static readonly TdsServer sql;

        static StandIns()
        {
            // Mono's settings provider reads the config of the entry assembly, which a test run
            // lacks, so the settings of the tests' app config are put in here.
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/com.selmelin.Properties.Settings");
            foreach (SettingElement setting in section.Settings)
                Settings.Default[setting.Name] = Convert.ChangeType(setting.Value.ValueXml.InnerText, Settings.Default.Properties[setting.Name].PropertyType);
            sql = new TdsServer(int.Parse(Settings.Default.Instance.Split(',')[1]), Settings.Default.UID, Settings.Default.PWD);
            sql.Start();
        }

        public static void Practice(string tsql = null)
        {
            sql.Load(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "practice.sql")));
            if (tsql != null)
                Exec(tsql);
        }

        public static void Exec(string tsql)
        {
            using (SqlConnection c = new SqlConnection(Settings.Default.ConnectionString))
            {
                c.Open();
                new SqlCommand(tsql, c).ExecuteNonQuery();
            }
        }

        public static ClinicApi Api(string version = "1.0.0.0")
        {
            ClinicApi api = new ClinicApi(Settings.Default.URL, Settings.Default.Credentials, "DRA,DRB", version);
            api.Start();
            return api;
        }
    }

    /// <summary>
    /// The service, driven as its host drives it.
    /// </summary>
    class Host : hlsvc
    {
        public bool Stopped;

        public void Start()
        {
            OnStart(new string[0]);
        }

        protected override void OnStop()
        {
            Stopped = true;
            base.OnStop();
        }

        /// <summary>
        /// Runs a timer's handler as the timer would.
        /// </summary>
        public void Fire(string handler)
        {
            typeof(hlsvc).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { null, null });
        }

        /// <summary>
        /// Stops the service, and the first daily timer that OnStop leaves to the end of the process.
        /// </summary>
        public void Halt()
        {
            Stop();
            ((IDisposable)typeof(hlsvc).GetField("daily_timer_initial", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).Dispose();
        }
    }
}
