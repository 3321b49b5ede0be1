/*
 * Receives a table ID when GetAll read items that failed to deserialize.
 */
namespace ixrinia.Repository
{
    public interface ITableErrorReporter
    {
        void ReportTableError(DbTableID tableID);
    }
}
