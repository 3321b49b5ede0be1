/*
 * Holds the two product-name parts for the dialog shown when a host license limit is reached, read
 * once from the license passed in.
 */
using ixrinia.License;

namespace ixrinia.IDE
{
    public class LicenseLimitReachedDialogViewModel
    {
        #region Construction
        public LicenseLimitReachedDialogViewModel(ILicense license)
        {
            this.ProductNameBold = license.ProductNameBold;
            this.ProductNameNonBold = license.ProductNameNonBold;
        }
        #endregion

        #region Public properties
        public string ProductNameBold { get; }
        public string ProductNameNonBold { get; }
        #endregion
    }
}
