/*
 * Each call creates a new TextLogger on the one TextWriter given at construction. The category's
 * ToString text is its line prefix, and properties are ignored.
 */
using System.Collections.Generic;
using System.IO;

namespace ixrinia.Utilities.Logging
{
	public class TextLoggerFactory : ILoggerFactory
	{
		private TextWriter TextWriter { get; }

		public TextLoggerFactory(TextWriter textWriter)
		{
			TextWriter = textWriter;
		}

		#region Implementation of ILoggerFactory

		public ILogger CreateLogger<TType>(TType category, params KeyValuePair<string, object>[] properties)
		{
			return new TextLogger(TextWriter, category.ToString());
		}

		#endregion
	}
}
