using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using IRuntimeClient = ixrinia.RuntimeClient.Interfaces.IRuntimeClient;

namespace ixrinia.IDE.Runtimes
{
    /// <summary>
    /// The native runtime window (ixrinia.NativeRuntimeClient.Runtime) for the solution: it is both
    /// the runtime client the IDE debugs through and the window it shows.
    /// </summary>
    public class NativeRuntimeResources : IRuntimeResources
    {
        private readonly NativeRuntimeClient.Runtime m_Runtime;

        public NativeRuntimeResources(ISolution solution)
        {
            m_Runtime = new NativeRuntimeClient.Runtime(solution);
        }

        public IRuntimeClient RuntimeClient => m_Runtime;

        public IModelessWindowView RuntimeWindow => m_Runtime;

        /// <summary>
        /// Closes the window if it is still open.
        /// </summary>
        public void Dispose()
        {
            if (!m_Runtime.IsWindowClosed)
            {
                m_Runtime.CloseWindow();
            }
        }
    }
}
