/*
 * Receives SCS print data from the host and hands each completed buffer to a writer, which is
 * created lazily from the connection's print-to-file settings. Each buffer is then acknowledged to
 * the 5250 data stream as complete or failed. The writer is kept across buffers, so one document
 * can span several calls. It is dropped when Print returns false, when an error occurs, or on
 * dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ixrinia.Utilities.Logging;
using LSCommon = ixrinia.Objects;

namespace ixrinia.Communications
{
	public class SCSPrinterRemoteHost : PrinterRemoteHost
	{
		/// <summary>
		/// Null between documents. It is created on the first buffer and reset to null whenever the
		/// writer finishes or fails, so the next buffer starts a new one.
		/// </summary>
		private ISCSWriter? m_pSCSWriter = null;

		private readonly CreateSCSWriterDelegate m_CreateSCSWriter;

		/// <summary>
		///
		/// </summary>
		public SCSPrinterRemoteHost(Connection connection, ILoggerFactory loggerFactory, CreateTelnetClientDelegate createTelnetClient, CreateSCSWriterDelegate createSCSWriter)
			: base(connection, loggerFactory, createTelnetClient)
		{
			m_CreateSCSWriter = createSCSWriter;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			m_pSCSWriter?.Dispose();
			m_pSCSWriter = null;
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void OnBufferComplete(byte[] data, int dataLength)
		{
			// The cast to P5250DataStream gives access to the printComplete and printError replies
			// sent below.
			var dataStream = (P5250DataStream)DataStream;

			/////////////////////////////////////////
			// Output trace of SCS data
			/////////////////////////////////////////
			m_PrinterLogger.DebugHex("SCS", data, dataLength, false);

			/////////////////////////////////////////
			// Print out the SCS bytes
			/////////////////////////////////////////
			try
			{
				/////////////////////////////////////////
				// Determine the type of printer
				/////////////////////////////////////////
				if (m_pSCSWriter == null)
				{
					SCSType type;
					if (Connection.PrinterPrintToFile)
					{
						// File type 1 selects plain text; any other value, e.g. 0 or 2, gives a
						// PDF file.
						if (Connection.PrinterFileType == 1)
						{
							type = SCSType.TEXT_FILE;
						}
						else
						{
							type = SCSType.PDF_FILE;
						}
					}
					else
					{
						type = SCSType.PRINTER;
					}

					m_pSCSWriter = m_CreateSCSWriter.Invoke(type, Connection);
				}

				/////////////////////////////////////////
				// Process the data
				/////////////////////////////////////////
				if (!m_pSCSWriter.Print(data, dataLength))
				{
					// A false result from Print ends the current writer; it is disposed so the
					// next buffer creates a fresh one.
					m_pSCSWriter.Dispose();
					m_pSCSWriter = null;
				}

				/////////////////////////////////////////
				// ACCEPT,PRINT_COMPLETE
				/////////////////////////////////////////
				m_PrinterLogger.Info("print_accept, PrintComplete");
				// The complete reply is sent even when the writer has just been closed.
				dataStream.printComplete();
			}
			catch (Exception error)
			{
				m_PrinterLogger.Error(error, "print_accept, PrintError");
				// A failure is reported back to the host instead of being rethrown, and the writer
				// is discarded so the next buffer starts clean.
				dataStream.printError();

				/////////////////////////////////////////
				// Close down the pSCSWriter, clean up
				/////////////////////////////////////////
				m_pSCSWriter?.Dispose();
				m_pSCSWriter = null;
			}
		}
	}
}
