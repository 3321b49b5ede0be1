/*
 * Hands out the one shared NullLogger for every category and property set, so callers get a logger
 * that discards all messages.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace ixrinia.Utilities.Logging
{
	public class NullLoggerFactory : ILoggerFactory
	{
		public static ILoggerFactory Instance { get; } = new NullLoggerFactory();

		public ILogger CreateLogger<TType>(TType category, params KeyValuePair<string, object>[] properties)
		{
			return NullLogger.Instance;
		}
	}
}
