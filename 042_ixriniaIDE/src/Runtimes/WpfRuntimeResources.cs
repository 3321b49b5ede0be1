using System;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;

namespace ixrinia.IDE.Runtimes
{
    /// <summary>
    /// The in-process WPF runtime for the solution. Stand-in: the WPF runtime that ran inside the
    /// IDE (037's RuntimeApplicationInstance and RuntimeViewModel, an older runtime client) is not
    /// part of this build, so creating it says so; the IDE runs and debugs through the native
    /// runtime (the default; the WPF toggle is hidden unless the WPF client is enabled).
    /// </summary>
    public class WpfRuntimeResources : IRuntimeResources
    {
        public WpfRuntimeResources(ISolution solution)
        {
            throw new NotSupportedException("The WPF runtime inside the IDE is not part of this build; turn off the WPF runtime toggle to run with the native runtime.");
        }

        public IRuntimeClient RuntimeClient => null;

        public IModelessWindowView RuntimeWindow => null;

        public void Dispose()
        {
        }
    }
}
