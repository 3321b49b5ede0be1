/*
 * Gives the license-limit dialog the two parts of the license's product name, copied once at
 * construction, plus a fixed title.
 */
using ixrinia.License;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public class LicenseLimitReachedDialogViewModel : SupportsTitlePrefix
	{
		public string ProductNameBold { get; }
		public string ProductNameNonBold { get; }

		public LicenseLimitReachedDialogViewModel( ILicense license )
		{
			ProductNameBold = license.ProductNameBold;
			ProductNameNonBold = license.ProductNameNonBold;

			Title = "License limit reached";
		}
	}
}
