using System;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public static class HostDataStreamFactory
    {
        /// <summary>
        /// Makes the managed 5250 display stream; the legacy native stream is not part of this
        /// assembly.
        /// </summary>
        public static Host5250DataStreamBase Create(ITelnetClient client, ILoggerFactory loggerFactory)
        {
            // The constructor is non-public, so Activator with NonPublic|Instance binding is
            // required; the args order (client, loggerFactory) must match a constructor or a
            // MissingMethodException is thrown at runtime.
            return (Host5250DataStreamBase)Activator.CreateInstance(typeof(S5250DataStream),
             System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
             binder: null,
             args: new object[] { client, loggerFactory },
             culture: null);
        }
    }
}
