using System.Windows.Media;
using ixrinia.License;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Dialogs
{
	/// <summary>
	/// The About box of the runtime client: product, version and build date of the licence in
	/// force, over the splash picture.
	/// </summary>
	public class HelpAboutDialogViewModel
	{
		private readonly VersionInformation m_VersionInformation;

		public HelpAboutDialogViewModel(ILicense license)
		{
			License = license;
			m_VersionInformation = new VersionInformation(license);
		}

		public ILicense License { get; }

		public ProductType ProductType => m_VersionInformation.ProductType;

		public string ProductName => m_VersionInformation.ProductName;

		public string Version => m_VersionInformation.Version;

		public string BuildDate => m_VersionInformation.BuildDate;

		public string CopyrightYears => m_VersionInformation.CopyrightYears;

		public ImageSource Splash => ResourceHelper.LoadImage("lookSplashImage", "lookUnknownImage");
	}
}
