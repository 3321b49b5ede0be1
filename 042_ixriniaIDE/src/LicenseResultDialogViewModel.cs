/*
 * Chooses an information or error icon and a fixed message from the success flag, and passes the
 * configurator's status text through unchanged for the host-configuration result dialog.
 */
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class LicenseResultDialogViewModel
    {
        #region Construction
        public LicenseResultDialogViewModel(bool successful, string statusMessage)
        {
            // The success flag decides both the icon resource and the summary message; the status
            // text is set the same way in either case.
            if (successful)
            {
                IconBitmap = ResourceHelper.LoadImage("lookInformationIcon", "lookDefaultImage");
                Message = "The host license(s) have been successfully applied.";
            }
            else
            {
                IconBitmap = ResourceHelper.LoadImage("lookErrorIcon", "lookDefaultImage");
                Message = "Errors occurred while attempting to apply the host licenses.";
            }

            StatusMessage = statusMessage;                
        }
        #endregion

        #region Public properties
        public ImageSource IconBitmap { get; private set; }
        public string Message { get; private set; }
        public string StatusMessage { get; private set; }
        #endregion
    }
}
