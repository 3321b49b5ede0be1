/*
 * Wraps another logger factory so that every logger it creates carries the session name as an
 * extra property, placed ahead of the caller's properties.
 */
using ixrinia.Utilities.Logging;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.ApplicationContext.Session
{
    public class SessionLoggerFactory : ILoggerFactory
    {
        private ILoggerFactory AggregatedLoggerFactory { get; }

        /// <summary>
        /// The name is read on each CreateLogger call, so changing it affects only loggers created
        /// afterwards.
        /// </summary>
        public string SessionName { get; set; }

        public SessionLoggerFactory(ILoggerFactory aggregatedLoggerFactory, string sessionName = null)
        {
            AggregatedLoggerFactory = aggregatedLoggerFactory;
            SessionName = sessionName;
        }

        public ILogger CreateLogger<TType>(TType category, params KeyValuePair<string, object>[] properties)
        {
            // For properties [("Id", 5)] and session name "S2", the wrapped factory receives
            // [("SessionName", "S2"), ("Id", 5)]; a null name is still passed as a property.
            var augmentedProperties = new[]
                {new KeyValuePair<string, object>("SessionName", SessionName)}.Concat(properties).ToArray();
            return AggregatedLoggerFactory.CreateLogger(category, augmentedProperties);
        }
    }
}
