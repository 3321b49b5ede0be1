/*
 * Enters a Monitor lock on the given object at construction and exits it in Dispose.
 */
using System;
using System.Threading;

namespace ixrinia.Utilities
{
	public class ObjectLock : IDisposable
	{
		public ObjectLock(object objectToLock)
		{
			m_LockedObject = objectToLock;
			Monitor.Enter(m_LockedObject);
		}

		~ObjectLock()
		{
		}

		public void Dispose()
		{
			if (m_LockedObject != null)
			{
				Monitor.Exit(m_LockedObject);
				// Cleared so a repeated Dispose does not call Exit again.
				m_LockedObject = null;
			}
			GC.SuppressFinalize(this);
		}

		private Object m_LockedObject;
	}
}
