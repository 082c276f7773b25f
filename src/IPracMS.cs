/*
 * Contract for a practice data source: three fixed queries and a notify lookup driven by lateness
 * rows.
 */
using System.Data;
using System.Data.SqlClient;

namespace com.selmelin
{
    public interface IPracMS
    {
        DataTable getLatenessDetails();
        DataTable getSessionDetails();
        DataTable getRecallDetails();
        DataTable getNotifyDetails(DataTable dtLates);
    }
}
