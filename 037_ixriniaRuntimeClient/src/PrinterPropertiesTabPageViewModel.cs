/*
 * Shows the printer settings of a host session's connection on the Printer tab, which appears only
 * for printer devices. Each value is read from the connection on every access, and with no
 * connection every text comes back empty. Non-string settings are converted with ToString, and the
 * two flag settings render as plain Yes or No text.
 */
using System.Windows;

using ixrinia.Communications;
using ixrinia.Resources;

namespace ixrinia.RuntimeClient
{
	public class PrinterPropertiesTabPageViewModel : PropertiesTabPageViewModelBase
	{
		Connection Connection => Session.Connection;

		public PrinterPropertiesTabPageViewModel(IHostSession session) : base(session)
		{
		}

		public override string Header => UIStrings.Printer;
		public override Visibility Visibility => this.PrinterTabVisibility;

		/// <summary>
		/// A null connection hides the tab rather than showing empty fields.
		/// </summary>
		public Visibility PrinterTabVisibility => Connection?.IsPrinterDevice ?? false ? Visibility.Visible : Visibility.Collapsed;

		public string Printer => Connection?.PrinterName ?? string.Empty;
		public string MessageQueueName => Connection?.PrinterMessageQueueName ?? string.Empty;
		public string MessageQueueLibrary => Connection?.PrinterMessageQueueLibrary ?? string.Empty;

		public string HostPrintTransform
		{
			get
			{
				if (Connection == null)
				{
					return string.Empty;
				}

				return Connection.UsePrinterHPT ? "Yes" : "No";
			}
		}

		public string ManufacturerTypeModel => Connection?.PrinterManufacturerMakeModel ?? string.Empty;
		/// <summary>
		/// Without a connection the conditional access makes the whole chain null, and the ??
		/// operator turns it into an empty string. The same holds for the lines below.
		/// </summary>
		public string FontSize => Connection?.PrinterFontSize.ToString() ?? string.Empty;
		public string FormFeed => Connection?.PrinterFormFeed.ToString() ?? string.Empty;
		public string PaperSource1 => Connection?.PrinterPaperSource1.ToString() ?? string.Empty;
		public string PaperSource2 => Connection?.PrinterPaperSource2.ToString() ?? string.Empty;
		public string Envelope => Connection?.PrinterEnvelope.ToString() ?? string.Empty;

		public string CodePage899Support
		{
			get
			{
				if (Connection == null)
				{
					return string.Empty;
				}

				return Connection.PrinterCodePage899Support ? "Yes" : "No";
			}
		}

		public string WorkstationCustName => Connection?.PrinterWorkstationCustomizationName ?? string.Empty;
		public string WorkstationCustLibrary => Connection?.PrinterWorkstationCustomizationLibrary ?? string.Empty;
	}
}
