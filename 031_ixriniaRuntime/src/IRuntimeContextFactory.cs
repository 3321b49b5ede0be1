/*
 * Builds a RuntimeContext pairing a runtime environment with one runnable.
 */
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    public interface IRuntimeContextFactory
    {
        RuntimeContext Create(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable);
    }
}
