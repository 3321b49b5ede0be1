/*
 * Loads host screens from a file. Files that JobData.IsOpenAccessNL accepts go to
 * JobData.LoadFromFile, and all other files go to the base loader.
 */
using ixrinia.Communications;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
  public class OpenAccessLocalHost : LocalHost
  {
    public OpenAccessLocalHost(string filename, ILoggerFactory loggerFactory)
      : base(filename, loggerFactory)
    {
    }

    protected override HostScreenData CreateFromFile(string filename)
    {
      return !JobData.IsOpenAccessNL(filename) ? base.CreateFromFile(filename) : JobData.LoadFromFile(filename);
    }
  }
}
