using System;

namespace as400recio
{
	/// <summary>
	/// Root of the MFC-style object model the translated classes stand on: every value a record
	/// field, a vector or a hashtable holds is a CObject. Dispose releases what a subclass owns.
	/// </summary>
	public class CObject : IDisposable
	{
		public virtual void Dispose()
		{
		}
	}
}
