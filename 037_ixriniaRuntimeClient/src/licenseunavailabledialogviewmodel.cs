/*
 * Gives the license-unavailable dialog the product name parts, each exposed under two separate
 * properties, plus a reason and a localized title from UIStrings.
 */
using ixrinia.License;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public class LicenseUnavailableDialogViewModel : SupportsTitlePrefix
	{
		public string ProductNameBold1 { get; }
		public string ProductNameBold2 { get; }
		public string ProductNameNonBold1 { get; }
		public string ProductNameNonBold2 { get; }
		public string Reason { get; }

		public LicenseUnavailableDialogViewModel( ILicense license, InvalidLicenseDetails? reason )
		{
			ProductNameBold1 = license.ProductNameBold;
			ProductNameBold2 = license.ProductNameBold;
			ProductNameNonBold1 = license.ProductNameNonBold;
			ProductNameNonBold2 = license.ProductNameNonBold;
			// Reason becomes an empty string when no details are passed or the details carry no
			// reason, so the view never gets null.
			Reason = reason?.Reason ?? string.Empty;

			Title = UIStrings.LicenseUnavailableTitle;
		}
	}
}
