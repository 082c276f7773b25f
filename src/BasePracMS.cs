/*
 * Runs SQL queries held in application settings against SQL Server and returns each result as a
 * DataTable. The constructor builds a connection string with a user ID and password, which
 * subclasses may replace. Each query makes its own SqlConnection from that string, and the adapter
 * opens and closes it during Fill. getNotifyDetails takes the rows of a lateness table and runs
 * the notify query once per row. realCommand renders a command with its parameter values written
 * inline, so the text can go to the event log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace com.selmelin
{
    public class BasePracMS:IPracMS
    {
        /// <summary>
        /// Read by every query method. Derived constructors assign it after this base constructor
        /// has run, so their value is the one the queries use.
        /// </summary>
        protected string connStr;
        public BasePracMS()
        {
            connStr = "Server=" +
                com.selmelin.Properties.Settings.Default.Instance +
                ";Database=" +
                com.selmelin.Properties.Settings.Default.Database +
                ";UID=" +
                com.selmelin.Properties.Settings.Default.UID +
                ";PWD=" +
                com.selmelin.Properties.Settings.Default.PWD;
        }

        #region IPracMS Members

        public DataTable getLatenessDetails()
        {
            SqlDataAdapter a = new SqlDataAdapter(
                com.selmelin.Properties.Settings.Default.SelectLates,
                new SqlConnection(
                connStr));

            DataSet ds = new DataSet();
            // This select command has no parameters, so realCommand returns the settings text with
            // a line break added.
            string real = realCommand(a.SelectCommand);
            EventWriter.Info("getLatenessDetails: " + real);
            a.Fill(ds, "Appointments");
            return ds.Tables["Appointments"];
        }

        public DataTable getSessionDetails()
        {
            try
            {
                SqlDataAdapter a = new SqlDataAdapter(
                    com.selmelin.Properties.Settings.Default.SelectSessions,
                    new SqlConnection(connStr));

                EventWriter.Info("getSessionDetails");
                DataSet ds = new DataSet();
                a.Fill(ds, "Sessions");
                return ds.Tables["Sessions"];
            }
            catch (Exception ex)
            {
                EventWriter.Error(ex.Message);
                throw ex;
            }
        }

        public DataTable getRecallDetails()
        {
            SqlDataAdapter a = new SqlDataAdapter(
                com.selmelin.Properties.Settings.Default.SelectToRecall,
                new SqlConnection(
                connStr));

            DataSet ds = new DataSet();
            string real = realCommand(a.SelectCommand);
            EventWriter.Info("getRecallDetails: " + real);
            a.Fill(ds, "Recalls");
            return ds.Tables["Recalls"];
        }

        public DataTable getNotifyDetails(DataTable dtLates)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Each column becomes a parameter named with an @ prefix, so a column Id gives @Id,
            // and the notify query text must use those names. Int32 maps to Int, DateTime to
            // DateTime, and String and every other type to NVarChar.
            foreach (DataColumn dcCol in dtLates.Columns)
            {
                SqlDbType sbt = SqlDbType.VarChar;
                switch (dcCol.DataType.Name)
                {
                    case "Int32":
                        sbt = SqlDbType.Int;
                        break;
                    case "String":
                        sbt = SqlDbType.NVarChar;
                        break;
                    case "DateTime":
                        sbt = SqlDbType.DateTime;
                        break;
                    default:
                        sbt = SqlDbType.NVarChar;
                        break;
                }
                parameters.Add(new SqlParameter("@" + dcCol.ColumnName, sbt));
            }

            DataSet ds = new DataSet();
            try
            {
                string allExecs = "";
                SqlCommand sc = new SqlCommand(
                    com.selmelin.Properties.Settings.Default.SelectToNotify, new SqlConnection(connStr));
                sc.Parameters.AddRange(parameters.ToArray());
                SqlDataAdapter sda = new SqlDataAdapter(sc);
                // One command is reused for every row, with its values overwritten in place. Each
                // Fill without a table name appends to the same default table, so ds.Tables[0]
                // collects the rows from all executions.
                foreach (DataRow dr in dtLates.Rows)
                {
                    foreach (DataColumn dcCol in dtLates.Columns)
                    {
                        sc.Parameters["@" + dcCol.ColumnName].Value = dr[dcCol.ColumnName];
                    }
                    allExecs += "getNotifyDetails:   " + realCommand(sc);
                    sda.Fill(ds);
                }

                EventWriter.Info(allExecs);

                // With no late rows Fill never runs, so an empty table comes back.
                return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            }
            catch (Exception ex)
            {
                EventWriter.Error(ex.Message);
                throw ex;
            }
        }

        protected static string realCommand(SqlCommand cmd)
        {
            string query = cmd.CommandText;
            foreach (SqlParameter p in cmd.Parameters)
            {
                if (p.SqlDbType == SqlDbType.NVarChar)
                {
                    query = query.Replace(p.ParameterName, "'" + p.Value.ToString() + "'");
                }
                else if (p.SqlDbType == SqlDbType.DateTime && !(p.Value is DBNull))
                {
                    DateTime parm = DateTime.Parse(p.SqlValue.ToString());
                    string sDetail;
                    sDetail = parm.Year.ToString() + "-" + parm.Month.ToString() + "-" + parm.Day.ToString();
                    query = query.Replace(p.ParameterName, "'" + sDetail + "'");
                }
                else
                    query = query.Replace(p.ParameterName, p.SqlValue.ToString());
            }
            return query + "\r\n";
        }

        #endregion
    }
}
