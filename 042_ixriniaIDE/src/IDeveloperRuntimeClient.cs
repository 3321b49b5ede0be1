/*
 * Combines IRuntimeClient and IDebugger with a runtime-open flag and Run overloads for the whole
 * solution or for a single Runnable.
 */
using ixrinia.Runtime;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.IDE {
    public interface IDeveloperRuntimeClient : IRuntimeClient, IDebugger {
        bool IsRuntimeOpen { get; }

        void Run(StartMode startMode, bool stepInto);

        void Run(Runnable runnable, StartMode startMode, bool stepInto);
    }
}
