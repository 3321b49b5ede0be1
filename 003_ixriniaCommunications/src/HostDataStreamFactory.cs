using System;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public static class HostDataStreamFactory
    {
        /// <summary>
        /// The feature switch is read on every call, so each stream uses the setting current when
        /// it is created.
        /// </summary>
        public static Host5250DataStreamBase Create(ITelnetClient client, ILoggerFactory loggerFactory)
        {
            // Both constructors are non-public, so Activator with NonPublic|Instance binding is
            // required; the args order (client, loggerFactory) must match a constructor or a
            // MissingMethodException is thrown at runtime.
            return ixrinia.Utilities.Features.UseManagedComms.IsEnabled
         ? (Host5250DataStreamBase)Activator.CreateInstance(typeof(S5250DataStream),
             System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
             binder: null,
             args: new object[] { client, loggerFactory },
             culture: null)
         : (Host5250DataStreamBase)Activator.CreateInstance(typeof(Legacy.S5250DataStream),
             System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
             binder: null,
             args: new object[] { client, loggerFactory },
             culture: null);
        }
    }
}
