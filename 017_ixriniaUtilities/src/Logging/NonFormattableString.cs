/*
 * Wraps a plain string; converting a FormattableString into this type throws
 * InvalidOperationException at run time.
 */
using System;

namespace ixrinia.Utilities.Logging
{
	public struct NonFormattableString
	{
		public NonFormattableString(string arg)
		{
			Value = arg;
		}

		public string Value { get; }

		public static implicit operator NonFormattableString(string arg)
		{
			return new NonFormattableString(arg);
		}

		public static implicit operator NonFormattableString(FormattableString arg)
		{
			throw new InvalidOperationException();
		}
	}
}
