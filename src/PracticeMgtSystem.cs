/*
 * Runs the practice system's SQL Server queries, whose texts come from application settings, and
 * returns their results as single integers or DataTables. Each public method builds a SqlCommand
 * and hands it to fill. fill attaches a new connection on the connStr the constructor set, logs
 * the table name and realCommand's text through EventWriter.Info, and lets SqlDataAdapter.Fill
 * open and close that connection while it fills a table of the given name.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace com.selmelin
{
    /// <summary>
    /// The practice system the service reads; connects with the ConnectionString setting, and every
    /// query text comes from application settings.
    /// </summary>
    public class PracticeMgtSystem:BasePracMS
    {
        public PracticeMgtSystem()
        {
            connStr = com.selmelin.Properties.Settings.Default.ConnectionString;
        }

        public int GetTimeNow()
        {
            // Takes the first column of the first row, so a query that gives no rows throws, and a
            // NULL there makes Convert.ToInt32 throw.
            return Convert.ToInt32(fill(new SqlCommand(com.selmelin.Properties.Settings.Default.SelectTimeNow), "TimeNow").Rows[0][0]);
        }

        public int GetSessionEnd()
        {
            return Convert.ToInt32(fill(new SqlCommand(com.selmelin.Properties.Settings.Default.SelectSessionEnd), "SessionEnd").Rows[0][0]);
        }

        public DataTable getAppointments(string providerlist)
        {
            // Each provider code becomes its own parameter, so the codes never become part of the
            // query text.
            SqlCommand sc = new SqlCommand();
            // Example: "A1,B2" binds @Provider0 = "A1" and @Provider1 = "B2", and turns each
            // @ProviderList in the setting's text into (@Provider0,@Provider1). Codes are not
            // trimmed, and an empty list still gives one empty-string parameter.
            string[] codes = providerlist.Split(',');
            string[] names = new string[codes.Length];
            for (int i = 0; i < codes.Length; i++)
            {
                names[i] = "@Provider" + i;
                sc.Parameters.Add(names[i], SqlDbType.NVarChar).Value = codes[i];
            }
            sc.CommandText = com.selmelin.Properties.Settings.Default.SelectAppointments
                .Replace("@ProviderList", "(" + string.Join(",", names) + ")");
            return fill(sc, "Appointments");
        }

        public DataTable getApptTypes()
        {
            return fill(new SqlCommand(com.selmelin.Properties.Settings.Default.SelectApptTypes), "ApptTypes");
        }

        public DataTable getApptStatus()
        {
            return fill(new SqlCommand(com.selmelin.Properties.Settings.Default.SelectApptStatus), "ApptStatus");
        }

        private DataTable fill(SqlCommand sc, string table)
        {
            sc.Connection = new SqlConnection(connStr);
            SqlDataAdapter a = new SqlDataAdapter(sc);

            DataSet ds = new DataSet();
            EventWriter.Info(table + ": " + realCommand(sc));
            a.Fill(ds, table);
            return ds.Tables[table];
        }
    }
}
