/*
 * Sends the paginated SCS document to a Windows print queue through the XPS print path. It uses
 * the queue named in the connection when one is set, and otherwise the default queue of the local
 * print server.
 */
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Documents;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
	[SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Owned by base writer")]
	public class SCSPrinterWriter : SCSXpsWriter
	{
		/// <summary>
		///
		/// </summary>
		public SCSPrinterWriter(ILoggerFactory loggerFactory, Connection connection, IDispatcher dispatcher)
			: base(loggerFactory, connection, dispatcher)
		{
		}

		/// <summary>
		///
		/// </summary>
		protected override void PrintXpsDocument(DocumentPaginator documentPaginator)
		{
			#region Local Function

			void WriteXpsDocument(PrintQueue printQueue)
			{
				var xpsWrite = PrintQueue.CreateXpsDocumentWriter(printQueue);
				xpsWrite.Write(documentPaginator);
			}

			#endregion Local Function

			#region Print specified printer

			// A null or empty name falls through to the default queue. A named queue returns right
			// after printing, so the default queue is not used as well.
			if (!string.IsNullOrEmpty(Connection.PrinterName))
			{
				using (var printServer = new LocalPrintServer())
				{
					// Both the print server and the queue are disposed once the write finishes.
					using (var printQueue = printServer.GetPrintQueue(Connection.PrinterName))
					{
						WriteXpsDocument(printQueue);
						return;
					}
				}
			}

			#endregion Print specified printer

			#region Print to default printer

			using (PrintQueue printQueue = LocalPrintServer.GetDefaultPrintQueue())
			{
				WriteXpsDocument(printQueue);
			}

			#endregion Print to default printer
		}
	}
}
