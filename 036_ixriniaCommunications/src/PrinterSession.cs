/*
 * Runs a host session for a printer. CreateRemoteHost first fills in a missing printer name from
 * the Windows profile's Device entry. It then builds an SCS remote host for DBCS code pages or
 * when HPT is off, and otherwise an HPT remote host, whose manufacturer/make/model comes from the
 * connection or from looking up the printer's driver name in the printer definitions. The worker
 * loop checks the licence, clears the busy flag and waits in AlteredAsync for the host to report
 * an update. It leaves when the session is no longer connected, the token is cancelled or an error
 * occurs. GetPrinterInfo wraps the native OpenPrinter/GetPrinter calls that supply the driver
 * name.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using LSCommon = ixrinia.Objects;

namespace ixrinia.Communications
{
	public class PrinterSession : HostSession, IPrinterHostSession
	{
		/// <summary>
		/// Loaded once from the settings' printer search path and used only to map a driver name to
		/// a manufacturer/make/model string when the connection has none.
		/// </summary>
		private readonly PrinterDefinitions m_PrinterDefinitions;

		/// <summary>
		/// Caller-supplied factories, so that CreateRemoteHost builds the host from the connection
		/// only after the printer name and model have been filled in.
		/// </summary>
		private readonly Func<Connection, SCSPrinterRemoteHost> m_CreateSCSPrinterRemoteHost;
		private readonly Func<Connection, HPTPrinterRemoteHost> m_CcreateHPTPrinterRemoteHost;

		/// <summary>
		///
		/// </summary>
		public new event StatusChangedHandler? SessionStatusChanged;

		/// <summary>
		///
		/// </summary>
		public new StatusIndicators Status => base.Status;

		/// <summary>
		///
		/// </summary>
		protected new void OnSessionStatusChanged(StatusIndicators status)
		{
			// Because the event is declared with 'new', only handlers attached to this class's
			// event run here; handlers attached through a HostSession-typed reference go to the
			// base event instead.
			SessionStatusChanged?.Invoke(status);
		}

		/// <summary>
		///
		/// </summary>
		public PrinterSession(IHostSessionSettings hostSessionSettings,
			ICommonUserConfiguration commonUserConfiguration,
			IHostFactory hostFactory,
			ILoggerFactory loggerFactory,
			Func<Connection, SCSPrinterRemoteHost> createSCSPrinterRemoteHost,
			Func<Connection, HPTPrinterRemoteHost> createHPTPrinterRemoteHost)
			: base(hostSessionSettings, commonUserConfiguration, hostFactory, loggerFactory)
		{
			m_CreateSCSPrinterRemoteHost = createSCSPrinterRemoteHost;
			m_CcreateHPTPrinterRemoteHost = createHPTPrinterRemoteHost;

			m_PrinterDefinitions = new PrinterDefinitions(hostSessionSettings.PrinterSearchPath);
		}

		/// <summary>
		/// 
		/// </summary>
		public IPrinterRemoteHost Host => base.Host as IPrinterRemoteHost ?? throw new InvalidOperationException("Host is not a printer remote host.");

		/// <summary>
		/// 
		/// </summary>
		protected override IHost? CreateRemoteHost(Connection connection)
		{
			IHost? result = null;

			/////////////////////////////////////////
			// Determine the printer to use
			/////////////////////////////////////////
			if (string.IsNullOrEmpty(connection.PrinterName))
			{
				// Using raw bytes for Raw bytes read from INI-File
				var buffer = new byte[256];
				// A zero return is treated as no Device entry, which is fatal because no printer
				// name can be chosen.
				if (NativeMethods.GetProfileString("Windows", "Device", string.Empty, buffer, buffer.Length) == 0)
				{
					m_CommsApiLogger.Error($"Could not find profile string for '\\Windows\\Device'");
					throw new HostException(HostException.APPLICATION_ERROR_303);
				}
				// The entry is comma-separated and its first field is the printer name, e.g.
				// "P1,drv,LPT1:" yields "P1".
				string[] printerLineParts = Encoding.Unicode.GetString(buffer).Split(new char[] { ',' });
				// Writing the name back into the connection lets the later lookup and the created
				// remote host see the resolved name.
				connection.PrinterName = printerLineParts[0];
			}

			/////////////////////////////////////////
			// Determine the type of printer
			/////////////////////////////////////////
			if (CodePage.IsDbcsECP(connection.HostCodePage) || !connection.UsePrinterHPT)
			{    // DBCS
				// The SCS host is chosen whenever the host code page is DBCS, even when HPT is
				// requested.
				result = m_CreateSCSPrinterRemoteHost.Invoke(connection);
			}
			else
			{
				/////////////////////////////////////////
				// Determine 'PrinterManufacturerMakeModel'
				/////////////////////////////////////////
				if (string.IsNullOrEmpty(connection.PrinterManufacturerMakeModel))
				{
					// Get the printer definitions
					if (!GetPrinterInfo(connection.PrinterName, out NativeMethods.PRINTER_INFO_2 printerInfo2))
					{
						string message = $"Printer information for '{connection.PrinterName}' could not be loaded.";
						m_CommsApiLogger.Error(message);
						throw new HostException(1000, message);
					}

					// The driver name from the PRINTER_INFO_2 data is the lookup key; a null or
					// blank result ends host creation with error 305.
					string? printerManufacturerMakeModel = m_PrinterDefinitions.FindPrinterManufacturerTypeAndModel(printerInfo2.pDriverName, true);
					if (string.IsNullOrWhiteSpace(printerManufacturerMakeModel))
					{
						m_CommsApiLogger.Error($"'ManufacturerTypeModel' could not be found for '{printerInfo2.pDriverName}'.");
						throw new HostException(HostException.APPLICATION_ERROR_305);
					}
					else
					{
						// Stored on the connection, so a later CreateRemoteHost call with the same
						// connection skips the driver lookup.
						connection.PrinterManufacturerMakeModel = printerManufacturerMakeModel;
					}
				}

				result = m_CcreateHPTPrinterRemoteHost.Invoke(connection);
			}

			return result;
		}

		/// <summary>
		///
		/// </summary>
		protected override async Task CreateWorkerTask(CancellationToken cancellationToken)
		{
			// Each pass checks the licence, clears the busy flag and blocks in AlteredAsync until
			// the host reports activity. The loop repeats only while the session is connected and
			// not cancelled.
			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					await CheckHostLicenseAsync()
						.ConfigureAwait(false);

					/////////////////////////////////////////
					// Client busy is always false, server will decide
					/////////////////////////////////////////
					IsClientBusy = false;

					/////////////////////////////////////////
					// Wait for something to happen
					/////////////////////////////////////////
					await AlteredAsync(cancellationToken)
						.ConfigureAwait(false);

					/////////////////////////////////////////
					// Exit if no longer connected
					/////////////////////////////////////////
					if (ConnectStage != HostConnectionStage.Connected)
					{
						break;
					}
				}
				catch (OperationCanceledException)
				{
					break; // do not need to log as this is expected action due to cancellationToken
				}
				catch (HostException error)
				{
					// Any other host error disconnects with the captured exception, and the loop
					// goes on to its next pass.
					if (error.ErrorCode != 12)
					{
						Disconnect(ExceptionDispatchInfo.Capture(error));
					}
					else
					{
						break;  // do not call Disconnect as we are already in process of doing so - exit on error
					}
				}
				catch (Exception error)
				{
					// ExceptionDispatchInfo keeps the original stack trace if the exception is
					// rethrown later.
					Disconnect(ExceptionDispatchInfo.Capture(error));
					break;  // exit on error
				}
			}
		}

		/// <summary>
		///
		/// </summary>
		public async Task<bool> AlteredAsync(CancellationToken cancellationToken)
		{
			await CheckHostLicenseAsync()
				.ConfigureAwait(false);

			if (Host == null)
			{
				return false;
			}

			try
			{
				// A true result marks the client busy only for the rest of this call, because the
				// finally block clears the flag again whether the wait succeeds, fails or is
				// cancelled.
				if (await Host.UpdatedAsync(cancellationToken)
					.ConfigureAwait(false))
				{
					IsClientBusy = true;
				}
			}
			catch (HostException error)
			{
				// Host errors are logged with their code and rethrown, so the worker loop decides
				// whether to disconnect.
				m_CommsApiLogger.Error(error, $"*****: Error {error.ErrorCode}!");
				throw;
			}
			finally
			{
				IsClientBusy = false;
			}

			// Returns true whether or not the host reported an update; false is returned only when
			// Host is null.
			return true;
		}

		/// <summary>
		/// Returns false with a default struct when the printer cannot be opened, when no size is
		/// reported, or when the second GetPrinter call fails.
		/// </summary>
		private bool GetPrinterInfo(string printerName, out NativeMethods.PRINTER_INFO_2 info)
		{
			info = default(NativeMethods.PRINTER_INFO_2);

			int result = NativeMethods.OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero);
			m_CommsApiLogger.Info($"{nameof(NativeMethods.OpenPrinter)} returned result='{result}'");

			if (result != 0)
			{
				try
				{
					int cnt;
					// The first call passes a null buffer of size zero only to learn, in cnt, how
					// many bytes the level 2 data needs.
					bool bresult = NativeMethods.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out cnt);
					m_CommsApiLogger.Info($"{nameof(NativeMethods.GetPrinter)} returned result='{bresult}' and needed:'{cnt}'");
					if (cnt > 0)
					{
						// The unmanaged buffer is sized from the first call and freed in finally,
						// after PtrToStructure has built the managed struct from it.
						var ptrPrinterInfo = Marshal.AllocHGlobal(cnt);
						try
						{
							bresult = NativeMethods.GetPrinter(hPrinter, 2, ptrPrinterInfo, cnt, out cnt);
							m_CommsApiLogger.Info($"{nameof(NativeMethods.GetPrinter)} returned result='{bresult}' and needed:'{cnt}'");
							if (bresult)
							{
								info = (NativeMethods.PRINTER_INFO_2)Marshal.PtrToStructure(ptrPrinterInfo, typeof(NativeMethods.PRINTER_INFO_2));
								return true;
							}
						}
						finally
						{
							Marshal.FreeHGlobal(ptrPrinterInfo);
						}
					}
				}
				finally
				{
					// Once OpenPrinter has succeeded, the printer handle is closed on every path,
					// including the early return.
					NativeMethods.ClosePrinter(hPrinter);
				}
			}

			return false;
		}
	}
}
