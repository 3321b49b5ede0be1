/*
 * Groups three connection settings: a 16-bit mode, a 64-bit isolation level and a Boolean flag.
 */
using System;

namespace ixrinia.Communications
{

	internal struct ConnectionSettings
	{

		public Int16 sMode;
		public Int64 lIsolationLevel;
		public Boolean bBinAsChar;

	}

}
