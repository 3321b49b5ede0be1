/*
 * Supplies a do-nothing runtime environment built from an empty runnable manager, a runtime
 * manager and builtins given nulls, an empty global object list, null logging and a null
 * dispatcher, shared through one static instance.
 */
using System;
using ixrinia.Runtime;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Inspector
{
    public class EmptyRuntimeEnvironment : Runtime.RuntimeEnvironment
    {
        public static EmptyRuntimeEnvironment Instance { get; } = new EmptyRuntimeEnvironment();

        public EmptyRuntimeEnvironment() : base(EmptyRunnableManager.Instance, new RuntimeManager(null, null, null, null), new Builtins(null), new GlobalObjectCollection(Array.Empty<Func<object>>()), NullLoggerFactory.Instance, NullDispatcher.Instance)
        {
        }
    }
}
