/*
 * Exposes one CCSID, used as the job-wide fallback when a field has none.
 */
namespace ixrinia.OpenAccess;

public interface ICcsidProvider
{
  int CCSID { get; }
}
