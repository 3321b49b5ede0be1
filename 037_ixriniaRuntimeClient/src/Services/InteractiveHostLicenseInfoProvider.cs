/*
 * Answers licensing and sign-on events by showing modal dialogs on the dispatcher and reporting
 * the user's choice back to the caller. Each method builds a dialog view model, shows it through
 * the modal dialog service inside Dispatcher.InvokeAsync, and treats a null dialog result as
 * false. ConfigureAwait(false) keeps the continuation off the captured context, so only the dialog
 * itself needs the dispatcher thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ixrinia.License;
using ixrinia.Utilities;
using System.Windows.Threading;

namespace ixrinia.RuntimeClient.Services
{
	public class InteractiveHostLicenseInfoProvider : IHostLicenseInfoProvider
	{
		private readonly IModalDialogService m_ModalDialogService;
		private readonly IDispatcher m_Dispatcher;

		public InteractiveHostLicenseInfoProvider(IModalDialogService modalDialogService, IDispatcher dispatcher)
		{
			m_ModalDialogService = modalDialogService ?? throw new ArgumentNullException(nameof(modalDialogService));
			m_Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		public async Task<(bool success, string password)> PasswordExpiredAsync(string username, string password)
		{
			var dialogViewModel = new PasswordExpiredDialogViewModel
			{
				Username = username,
				OldPassword = password
			};
			var result = await m_Dispatcher.InvokeAsync(() =>
			{
				return m_ModalDialogService.ShowDialog(dialogViewModel);
			}, DispatcherPriority.Normal, CancellationToken.None).ConfigureAwait(false);

			// NewPassword is returned even when the dialog was cancelled, so callers must check
			// success first.
			return (result ?? false, dialogViewModel.NewPassword);
		}

		public async Task<bool> LicenseLimitReachedAsync(ILicense license)
		{
			var dialogViewModel = new LicenseLimitReachedDialogViewModel(license);
			var result = await m_Dispatcher.InvokeAsync(() =>
			{
				return m_ModalDialogService.ShowDialog(dialogViewModel);
			}, DispatcherPriority.Normal, CancellationToken.None).ConfigureAwait(false);

			return result ?? false;
		}

		public async Task<bool> UserSuspendedAsync(ILicense license, string username)
		{
			var dialogViewModel = new UserIDSuspendedDialogViewModel(license, username);
			var result = await m_Dispatcher.InvokeAsync(() =>
			{
				return m_ModalDialogService.ShowDialog(dialogViewModel);
			}, DispatcherPriority.Normal, CancellationToken.None).ConfigureAwait(false);

			return result ?? false;
		}

		public async Task LicenseInvalidAsync(ILicense license, InvalidLicenseDetails? details)
		{
			// Here the view model is created inside the dispatched action, and the dialog's result
			// is discarded.
			await m_Dispatcher.InvokeAsync(() =>
			{
				var dialogViewModel = new LicenseUnavailableDialogViewModel(license, details);
				return m_ModalDialogService.ShowDialog(dialogViewModel);
			}, DispatcherPriority.Normal, CancellationToken.None).ConfigureAwait(false);
		}
	}
}
