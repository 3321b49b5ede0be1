/*
 * Defines the Printer Properties dialog for a host session, with printer, connection, certificate
 * and encryption tabs in that order. The Printer tab comes first, so SelectedIndex picks it
 * whenever the connection is a printer device. The repository goes only to the Connection tab,
 * which reads its policies to decide masking.
 */
using System.Collections.ObjectModel;

using ixrinia.Communications;
using ixrinia.Resources;

namespace ixrinia.RuntimeClient
{
	using ixrinia.Repository.Interfaces;

	public class PrinterPropertiesViewModel : PropertiesViewModelBase
	{
		IRepository Repository { get; }
		IHostSession HostSession { get; }
		CertificateViewModel Certificate { get; }

		public override string Title => UIStrings.PrinterProperties;

		public PrinterPropertiesViewModel(IRepository repository, IHostSession hostSession, CertificateViewModel certificate = null)
		{
			this.Repository = repository;
			this.HostSession = hostSession;
			this.Certificate = certificate;
		}

		protected override ObservableCollection<PropertiesTabPageViewModelBase> CreateTabs()
		{
			return new ObservableCollection<PropertiesTabPageViewModelBase>
			{
				new PrinterPropertiesTabPageViewModel(this.HostSession),
				new ConnectionPropertiesTabPageViewModel(this.HostSession, this.Repository),
				new CertificatePropertiesTabPageViewModel(this.HostSession, this.Certificate),
				new EncryptionPropertiesTabPageViewModel(this.HostSession),
			};
		}
	}
}
