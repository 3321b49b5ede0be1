using System;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;

namespace ixrinia.IDE.Runtimes
{
    /// <summary>
    /// The SmartFrame hosted inside the IDE for a preview of the solution's SmartFrame page.
    /// Stand-in: 015's SmartFrameWindowViewModel wants a deployment client updater (Squirrel) that
    /// only 015's own start registers, with its own SmartFrame licence, and builds its clients
    /// through 015's private Program.CreateRuntimeViewModel, so creating it here says so; the
    /// preview caller shows the message as a hint. With the WPF toggle off the SmartFrame URL is
    /// started as its own process.
    /// </summary>
    public class WpfSmartFrameResources : IRuntimeResources
    {
        public WpfSmartFrameResources(ISolution solution, string hostUri)
        {
            throw new NotSupportedException("The SmartFrame inside the IDE is not part of this build; turn off the WPF runtime toggle to start the SmartFrame on its own.");
        }

        public IRuntimeClient RuntimeClient => null;

        public IModelessWindowView RuntimeWindow => null;

        public void Dispose()
        {
        }
    }
}
