/*
 * Uses the BasePracMS queries but connects with Windows integrated security instead of the user ID
 * and password settings.
 */
using System.Data.SqlClient;

namespace com.selmelin
{
    public class MedicalDirector:BasePracMS
    {
        public MedicalDirector()
        {
            connStr = "Server=" +
                com.selmelin.Properties.Settings.Default.Instance + 
                ";Database=" + 
                com.selmelin.Properties.Settings.Default.Database +
                ";Trusted_Connection=true;";
        }
    }
}
