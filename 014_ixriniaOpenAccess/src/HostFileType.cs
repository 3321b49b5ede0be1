/*
 * Classifies a host file as physical, logical, or not yet known.
 */
namespace ixrinia.OpenAccess;

public enum HostFileType
{
  Unknown,
  PhysicalFile,
  LogicalFile
}
