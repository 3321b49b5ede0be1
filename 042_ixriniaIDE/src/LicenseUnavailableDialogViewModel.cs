/*
 * Supplies the license-unavailable dialog with the product name's bold and non-bold parts, each
 * exposed twice under separate properties, all copied from the license at construction.
 */
using ixrinia.License;

namespace ixrinia.IDE
{
    public class LicenseUnavailableDialogViewModel
    {
        #region Construction
        public LicenseUnavailableDialogViewModel(ILicense license)
        {
            ProductNameBold1 = license.ProductNameBold;
            ProductNameBold2 = license.ProductNameBold;
            ProductNameNonBold1 = license.ProductNameNonBold;
            ProductNameNonBold2 = license.ProductNameNonBold;

        }
        #endregion

        #region Public properties
        public string ProductNameBold1 { get; private set; }
        public string ProductNameBold2 { get; private set; }
        public string ProductNameNonBold1 { get; private set; }
        public string ProductNameNonBold2 { get; private set; }
        #endregion
    }
}
