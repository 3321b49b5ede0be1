/*
 * Value pairing a log category and level with an IntPtr handle. From sets all three, and the
 * setters are private.
 */
using System;
using ixrinia.Utilities.Logging;

namespace ixrinia.Utilities
{
	public struct TraceHandle
	{
		public LogCategory LogCategory { get; private set; }
		public Logging.LogLevel LogLevel { get; private set; }
		public IntPtr Handle {get; private set;}

		public static TraceHandle From(LogCategory logCategory, Logging.LogLevel logLevel, IntPtr handle)
		{
			return new TraceHandle
			{
				LogCategory = logCategory,
				LogLevel = logLevel,
				Handle = handle
			};
		}
	}
}
