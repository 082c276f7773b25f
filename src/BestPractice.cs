/*
 * Uses the BasePracMS queries unchanged and only rebuilds the connection string, with the SQL
 * Server user ID and password taken from settings.
 */
using System.Data.SqlClient;

namespace com.selmelin
{
    public class BestPractice:BasePracMS
    {
        public BestPractice()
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
    }
}
