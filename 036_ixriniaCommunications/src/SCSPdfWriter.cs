/*
 * Produces a PDF file in place of printed output. The paginated document is first written as XPS
 * into an in-memory package. That stream is then opened as an XPS model and converted by PdfSharp
 * into the connection's file name, resolved to an absolute path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Package = System.IO.Packaging.Package;

namespace ixrinia.Communications
{
	[SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Owned by base writer")]
	public class SCSPdfWriter : SCSXpsWriter
	{
		/// <summary>
		///
		/// </summary>
		public SCSPdfWriter(ILoggerFactory loggerFactory, Connection connection, IDispatcher dispatcher)
			: base(loggerFactory, connection, dispatcher)
		{
		}

		/// <summary>
		///
		/// </summary>
		protected override void PrintXpsDocument(DocumentPaginator documentPaginator)
		{
			string fileName = DataPathResolver.RelativeToAbsolute(Connection.PrinterFileName);
			var memoryStream = new MemoryStream();

			// The document and package are disposed before conversion, so the XPS writer has
			// finished the package held in memoryStream.
			using (Package package = Package.Open(memoryStream, FileMode.Create))
			{
				using (var document = new XpsDocument(package))
				{
					var writer = XpsDocument.CreateXpsDocumentWriter(document);
					writer.Write(documentPaginator);
				}
			}

			var model = PdfSharp.Xps.XpsModel.XpsDocument.Open(memoryStream);
			PdfSharp.Xps.XpsConverter.Convert(model, fileName, 0);
		}
	}
}
