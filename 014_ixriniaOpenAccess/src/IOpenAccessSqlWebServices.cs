/*
 * Runs a SQL query asynchronously and returns the result as an XML document.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ixrinia.OpenAccess;

public interface IOpenAccessSqlWebServices
{
  Task<XDocument> ExecuteQueryAsync(string query, CancellationToken cancellationToken);
}
