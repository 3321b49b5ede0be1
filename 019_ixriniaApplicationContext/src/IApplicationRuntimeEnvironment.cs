using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The runtime environment of an application session: the script runtime plus the library
    /// procedures its macros have declared.
    /// </summary>
    public interface IApplicationRuntimeEnvironment : IRuntimeEnvironment, System.IDisposable
    {
        Libraries Libraries { get; }
    }
}
