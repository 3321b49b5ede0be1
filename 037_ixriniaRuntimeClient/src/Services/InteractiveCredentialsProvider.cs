/*
 * Supplies sign-on credentials for a Connection, taken either from the common user configuration
 * or from the connection itself, depending on UseCommonCredentials. Stored credentials are
 * returned as they are when they report Complete and confirmation is not forced. Otherwise a modal
 * credentials dialog is shown, and the entered username is written back to the same source. The
 * password is written back only when the user ticks save. The async entry point runs the whole
 * synchronous flow on the dispatcher, so the dialog is always shown there.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using ixrinia.Communications;
using ixrinia.Designer;
using ixrinia.License;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;
using System.Windows.Threading;

namespace ixrinia.RuntimeClient.Services
{
	public class InteractiveCredentialsProvider : ICredentialsProvider
	{
		private ProductType ProductType { get; }
		private ICommonUserConfiguration CommonUserConfiguration { get; }
		private IModalDialogService ModelDialogService { get; }
		private IRepository Repository { get; }
		private IDispatcher Dispatcher { get; }

		public InteractiveCredentialsProvider(ProductType productType, ICommonUserConfiguration commonUserConfiguration, IModalDialogService modelDialogService, IRepository repository, IDispatcher dispatcher)
		{
			ProductType = productType;
			// productType is the only argument not null-checked.
			CommonUserConfiguration = commonUserConfiguration ?? throw new ArgumentNullException(nameof(commonUserConfiguration));
			ModelDialogService = modelDialogService ?? throw new ArgumentNullException(nameof(modelDialogService));
			Repository = repository ?? throw new ArgumentNullException(nameof(repository));
			Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		public bool GetCredentials(string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials = false)
		{
			return InternalGetCredentials(connection.UseCommonCredentials, description, connection, out credentials, forceConfirmCredentials);
		}

		public Task<Credentials?> GetCredentialsAsync(string description, Connection connection, CancellationToken cancellationToken, bool forceConfirmCredentials = false)
		{
			return InternalGetCredentialsAsync(connection.UseCommonCredentials, description, connection, cancellationToken, forceConfirmCredentials);
		}

		private bool InternalGetCredentials(bool usingCommonCredentials, string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials)
		{
			// On a false return the out value still holds these stored credentials, not an empty
			// pair.
			credentials = usingCommonCredentials ? GetCredentialsFromUserConfiguration() : GetCredentialsFromConnection(connection);

			if (!forceConfirmCredentials && credentials.Complete)
			{
				return true;
			}

			// The save checkbox is shown only if the product type reports IsDeveloper() or policy
			// enables password caching, and the credentials have a persistent home: the common
			// configuration, or a connection the ConnectionManager can save.
			var allowSavePassword = (ProductType.IsDeveloper() || Repository.Policies.PasswordCacheFeature) && (usingCommonCredentials || IsPersistentConnection(connection));

			var viewModel = new CredentialsDialogViewModel
			{
				Description = description,
				Username = credentials.Username,
				Password = credentials.Password,
				UsesCaseSensitivePasswords = connection.CaseSensitivePassword,
				SaveCheckboxVisibility = allowSavePassword ? Visibility.Visible : Visibility.Collapsed
			};

			// A cancelled dialog or a blank or whitespace username makes the call return false,
			// and nothing is saved.
			if (ModelDialogService.ShowDialog(viewModel) != true ||
				string.IsNullOrWhiteSpace(viewModel.Username))
			{
				return false;
			}

			if (usingCommonCredentials)
			{
				SaveCredentialsToUserConfiguration(viewModel.SavePassword, viewModel.Username, viewModel.Password);
			}
			else
			{
				SaveCredentialsToConnection(viewModel.SavePassword, connection, viewModel.Username, viewModel.Password);
			}

			// The caller gets the typed password even when it was not saved.
			credentials = new Credentials(viewModel.Username, viewModel.Password);
			return true;
		}

		private Credentials GetCredentialsFromUserConfiguration()
		{
			return new Credentials(CommonUserConfiguration != null ? CommonUserConfiguration.SignonUsername : string.Empty, CommonUserConfiguration != null ? CommonUserConfiguration.SignonPassword : string.Empty);
		}

		private Credentials GetCredentialsFromConnection(Connection connection)
		{
			// A null username or password on the connection becomes an empty string.
			return new Credentials(connection.Username ?? string.Empty, connection.Password ?? string.Empty);
		}

		private void SaveCredentialsToUserConfiguration(bool savePassword, string username, string password)
		{
			if (CommonUserConfiguration == null)
			{
				return;
			}

			// The username is always overwritten; an unticked save leaves any previously stored
			// password in place.
			CommonUserConfiguration.SignonUsername = username;
			if (savePassword)
			{
				CommonUserConfiguration.SignonPassword = password;
			}
		}

		private bool IsPersistentConnection(Connection connection)
		{
			return Repository.ConnectionManager.CanSave(connection);
		}

		private void SaveCredentialsToConnection(bool savePassword, Connection connection, string username, string password)
		{
			try
			{
				var modified = false;

				// Reload connection to ensure we don't mess with others properties that were saved while we were asking for the username.
				Connection loadedConnection = Repository.ConnectionManager.Find(connection.Name);
				// A connection not found by name, such as an unsaved one, gets nothing written
				// back.
				if (loadedConnection == null)
				{
					return;
				}

				if (loadedConnection.Username != username)
				{
					loadedConnection.Username = username;
					modified = true;
				}
				if (savePassword && loadedConnection.Password != password)
				{
					loadedConnection.Password = password;
					loadedConnection.PasswordConfirmation = password;
					modified = true;
				}
				// Save runs only when a value actually differs, so re-entering the same
				// credentials leaves the stored connection untouched.
				if (modified)
				{
					Repository.ConnectionManager.Save(loadedConnection);
				}
			}
			catch (Exception)
			{
			}
		}

		private Task<Credentials?> InternalGetCredentialsAsync(bool usingCommonCredentials, string description, Connection connection, CancellationToken cancellationToken, bool forceConfirmCredentials)
		{
			// A true result from the synchronous flow becomes the credentials, and false becomes
			// null; the token is handed to the dispatcher call.
			return Dispatcher.InvokeAsync(() =>
			{
				if (InternalGetCredentials(usingCommonCredentials, description, connection, out Credentials credentials, forceConfirmCredentials))
				{
					return (Credentials?)credentials;
				}

				return null;
			}, DispatcherPriority.Normal, cancellationToken);
		}
	}
}
