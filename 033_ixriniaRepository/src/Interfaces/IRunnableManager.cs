using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Gives the runtime the runnables of a repository; Find returns null for an unknown name.
    /// </summary>
    public interface IRunnableManager
    {
        IEnumerable<IRunnable> Runnables { get; }

        IRunnable Find(string name);
    }
}
