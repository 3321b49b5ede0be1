namespace as400recio {
	/// <summary>
	/// Wraps a private lock object so enter and leave use the same monitor.
	/// </summary>
	public class Monitor : System.IDisposable
	{
		public Monitor()
		{
			this.m_Monitor = new object();
		}
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
		}

		public  void   enter() {
			// Must be matched by leave on the same thread; the lock is reentrant.
			System.Threading.Monitor.Enter (m_Monitor);
		}
		public  void   leave() {
			System.Threading.Monitor.Exit (m_Monitor);
		}

		private object m_Monitor;
	}

	/// <summary>
	/// Scoped lock: entered on construction and released on Dispose, for use with a using block.
	/// </summary>
	public class Lock : System.IDisposable
	{
		public Lock(Monitor monitor)
		{
			m_Monitor = monitor  ?? throw new System.ArgumentNullException(nameof(monitor));
			m_Monitor.enter();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()

		{
			// Disposing twice calls leave twice and throws once the lock is no longer held.
			m_Monitor.leave();
		}

		private readonly Monitor m_Monitor;
	}
}	
