/*
 * Defines the Display Properties dialog for a display session, building its seven tabs from the
 * display manager, its host session and the repository. The order in CreateTabs is the display
 * order, and SelectedIndex scans it for the first visible tab. The certificate view model is
 * optional and is passed on as null when omitted.
 */
using System.Collections.ObjectModel;

using ixrinia.Resources;

namespace ixrinia.RuntimeClient
{
	using ixrinia.ApplicationContext;
	using ixrinia.Repository.Interfaces;

	public class DisplayPropertiesViewModel : PropertiesViewModelBase
	{
		IRepository Repository { get; }
		IDisplayManager DisplayManager { get; }
		CertificateViewModel Certificate { get; }

		public override string Title => UIStrings.DisplayProperties;

		public DisplayPropertiesViewModel(IRepository repository, IDisplayManager displayManager, CertificateViewModel certificate = null)
		{
			this.Repository = repository;
			this.DisplayManager = displayManager;
			this.Certificate = certificate;
		}

		/// <summary>
		/// The base class calls this once, on the first read of Tabs. Each tab computes its
		/// visibility on every read, not at construction.
		/// </summary>
		protected override ObservableCollection<PropertiesTabPageViewModelBase> CreateTabs()
		{
			return new ObservableCollection<PropertiesTabPageViewModelBase>
			{
				new ScreenPropertiesTabPageViewModel(this.DisplayManager, this.Repository),
				new FilePropertiesTabPageViewModel(this.DisplayManager),
				new ConnectionPropertiesTabPageViewModel(this.DisplayManager.DisplayHostSession, this.Repository),
				new CertificatePropertiesTabPageViewModel(this.DisplayManager.DisplayHostSession, this.Certificate),
				new EncryptionPropertiesTabPageViewModel(this.DisplayManager.DisplayHostSession),
				new OpenLookPropertiesTabPageViewModel(this.DisplayManager, this.Repository),
				new PrinterPropertiesTabPageViewModel(this.DisplayManager.DisplayHostSession),
			};
		}
	}
}
