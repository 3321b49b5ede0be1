using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Factory signature matching IRuntimeContextFactory.Create.
    /// </summary>
    public delegate RuntimeContext RuntimeContextCreateDelegate(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable);
}
