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

        private bool m_Closed;

        public NativeRuntimeResources(ISolution solution)
        {
            m_Runtime = new NativeRuntimeClient.Runtime(solution);
            // Heard before the IDE's own handler, which disposes these resources while the window is closing.
            m_Runtime.WindowClosed += (sender, args) => m_Closed = true;
        }

        public IRuntimeClient RuntimeClient => m_Runtime;

        public IModelessWindowView RuntimeWindow => m_Runtime;

        /// <summary>
        /// Closes the window if it is still open.
        /// </summary>
        public void Dispose()
        {
            if (!m_Closed && !m_Runtime.IsWindowClosed)
            {
                m_Runtime.CloseWindow();
            }
        }
    }
}
