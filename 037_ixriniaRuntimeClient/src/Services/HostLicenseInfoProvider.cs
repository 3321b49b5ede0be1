/*
 * Handles the license system's prompts for expired passwords, reached license limits, suspended
 * users and invalid licenses by showing one modal dialog per case through the injected dialog
 * service. Each method builds a dialog view model from its arguments, shows it and turns the
 * dialog result into a bool, where only a result of true counts as yes.
 */
#region Constructs

using ixrinia.License;
using ixrinia.Utilities;

#endregion

namespace ixrinia.RuntimeClient.Services
{
    public class HostLicenseInfoProvider : IHostLicenseInfoProvider
    {
        readonly IModalDialogService m_ModalDialogService;

        public HostLicenseInfoProvider(IModalDialogService modalDialogService)
        {
            m_ModalDialogService = modalDialogService;
        }

        public bool PasswordExpired(string username, string password, out string newPassword)
        {
            var expiredDialogViewModel = new PasswordExpiredDialogViewModel
                                         {
                                             Username = username,
                                             OldPassword = password
                                         };

            var result = m_ModalDialogService.ShowDialog(expiredDialogViewModel);

            // The new password is copied out whatever the dialog result, so after a cancel it
            // holds whatever the view model was left with.
            newPassword = expiredDialogViewModel.NewPassword;

            return result == true;
        }

        public bool LicenseLimitReached(ILicense license)
        {
            var viewModel = new LicenseLimitReachedDialogViewModel(license);

            var isLoggedIn = m_ModalDialogService.ShowDialog(viewModel);

            return isLoggedIn == true;
        }

        public bool UserSuspended(ILicense license, string username)
        {
            var viewModel = new UserIDSuspendedDialogViewModel(license, username);

            var isLoggedIn = m_ModalDialogService.ShowDialog(viewModel);

            return isLoggedIn == true;
        }

        public void LicenseInvalid(ILicense license)
        {
            var viewModel = new LicenseUnavailableDialogViewModel(license);

            // The dialog result is ignored, because this method returns nothing to the caller.
            m_ModalDialogService.ShowDialog(viewModel);
        }
    }
}
