/*
 * Makes a service provider ServiceProvider.Current for a using scope. The constructor records the
 * previous current provider and pushes the new one. Dispose pops the stack through the token that
 * Push returned.
 */
using System;

namespace ixrinia.Utilities
{
	public class ScopeActiveServiceProvider : IDisposable
	{
		readonly IDisposable m_Disposable;

		public ScopeActiveServiceProvider(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			ScopedServiceProvider = serviceProvider;
			PreviouServiceProvider = ServiceProvider.Current;
			m_Disposable = ServiceProvider.Push(ScopedServiceProvider);
		}

		public IServiceProvider PreviouServiceProvider { get; private set; }
		public IServiceProvider ScopedServiceProvider { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			m_Disposable.Dispose();
		}
	}
}
