/*
 * Contracts for talking to a host. IHost has the connection lifecycle: asynchronous connect and
 * update, disconnect, status and a keep-alive interval. IDisplayHost adds screen size, the
 * presentation space as a uint array, the cursor and key and text sending. IDisplayHostSession
 * exposes an IDisplayHost through Host and adds screen and batch events and file open and close.
 * IHostFactory builds remote, local and license hosts, either from a Connection or from a file
 * path.
 */
using System;
using System.Threading.Tasks;

using ixrinia.Utilities;

namespace ixrinia.Communications
{
	#region interface IDisplayHostSession
	public interface IDisplayHostSession : IHostSession, IDisposable
	{
		#region events
		event NextScreenHandler NextScreen;
		event BatchStartReachedHandler BatchStartReached;
		event BatchEndReachedHandler BatchEndReached;
		event ClosedHandler Closed;
		event UpdateHandler Updated;
		#endregion
		#region properties
		IDisplayHost Host { get; }

		bool IsConnected { get; }
		bool IsConnectedLocally { get; }
		bool IsConnectedRemotely { get; }

		int Cursor { get; set; }
		uint[] PS { get; }

		RegionInfo RegionInfo { get; }

		string BatchFile { get; }
		string ScreenFile { get; }
		#endregion
		#region methods
		void SysReq (SysReqOptions option);
		void Open (string filename);
		void Close ();

		/// <summary>
		/// Returns a scope that ends when it is disposed, so sends meant to go together belong
		/// inside one using block.
		/// </summary>
		IDisposable BeginSendScope ();
		void SendKey (string key);
		void SendKey(VirtualKey virtualKey);
		void SendString (string data, bool writeDataToTrace);
		#endregion
	}
	#endregion
	#region interface IDisplayHost
	public interface IDisplayHost : IHost, IDisposable
	{
		#region properties
		int Columns { get; }
		int Rows { get; }

		uint[] PS { get; }
		int Cursor { get; set; }

		bool NonBusyKeySent { get; }

		RegionInfo RegionInfo { get; }
		HostScreenData ScreenData { get; }
		#endregion
		#region methods
		IDisposable BeginSendScope ();
		void SendKey (string szKey);
		void SendString (string data, bool writeDataToTrace);
		void ClearUpdate ();
		void UpdateStatusFromOIA ();
		#endregion
	}
	#endregion
	#region interface IHost
	public interface IHost : IDisposable
	{
		#region events
		event StatusChangedHandler StatusChanged;
		#endregion
		#region properties
		StatusIndicators Status { get; }
		/// <summary>
		/// Nullable, so null can stand for no keep-alive interval at all.
		/// </summary>
		TimeSpan? KeepAlive { get; set; }
		#endregion
		#region methods
		/// <summary>
		/// Both asynchronous calls take a cancellation token, which the caller can use to stop a
		/// hanging connect or wait.
		/// </summary>
		Task<SecurityDetails> ConnectAsync (System.Threading.CancellationToken cancellationToken);
		Task<WhatsUpdated> UpdatedAsync (System.Threading.CancellationToken cancellationToken);
		void Disconnect ();
		#endregion
	}
	#endregion
	#region interface IHostFactory
	public interface IHostFactory
	{
		#region methods
		IHost CreateRemoteHost (Connection connection);
		ILocalHost CreateLocalHost (string filePath);
		ILicenseRemoteHost CreateLicenseRemoteHost (Connection connection);
		#endregion
	}
	#endregion
}
