/*
 * Holds the product-name parts and the suspended user's ID for the suspended-user dialog, copied
 * once from the license and username passed in.
 */
using ixrinia.License;

namespace ixrinia.IDE
{
    public class UserIDSuspendedDialogViewModel
    {
        #region Construction
        public UserIDSuspendedDialogViewModel(ILicense license, string username)
        {
            this.ProductNameBold = license.ProductNameBold;
            this.ProductNameNonBold = license.ProductNameNonBold;
            this.UserID = username;
        }
        #endregion

        #region Public properties
        public string ProductNameBold { get; }
        public string ProductNameNonBold { get; }
        public string UserID { get; }
        #endregion
    }
}
