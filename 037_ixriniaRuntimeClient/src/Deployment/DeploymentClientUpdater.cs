/*
 * Checks a Squirrel release feed for a newer client and applies it according to the configured
 * update mode. A public CheckForUpdates call loads the deployment configuration, claims a shared
 * in-progress flag and queues CheckForUpdatesAsync on the dispatcher. That method releases the
 * flag in its finally block, so at most one check runs at a time. Manual mode shows a wait cursor
 * and reports when nothing is found. Silent mode installs at once and offers a restart through the
 * taskbar. Any other mode asks the user through UpdateAvailableDialogViewModel and restarts the
 * process once an update has been applied.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;

using Squirrel;

using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;
using ixrinia.License;
using ixrinia.Resources;


namespace ixrinia.RuntimeClient.Deployment
{
	public class DeploymentClientUpdater : IDeploymentClientUpdater
	{
		/// <summary>
		/// Holds 1 while a check runs and 0 otherwise; every read and write goes through
		/// Interlocked.
		/// </summary>
		private long m_UpdateInProgress;

		private Window Window { get; }
		private CreateUpdateManager CreateUpdateManager { get; }
		private IMessageBoxService MessageBoxService { get; }
		private IModalDialogService ModalDialogService { get; }
		private ILicenseProvider LicenseProvider { get; }
		private ILogger Logger { get; }
		private IDispatcher Dispatcher { get; }

		public event EventHandler<UpdateAvailableEventArgs>? UpdateAvailable;

		public DeploymentClientUpdater(Window window, CreateUpdateManager createUpdateManager,
			IMessageBoxService messageBoxService, IModalDialogService modalDialogService,
			ILoggerFactory loggerFactory, ILicenseProvider licenseProvider, IDispatcher dispatcher)
		{
			Window = window;
			CreateUpdateManager = createUpdateManager ?? throw new ArgumentNullException(nameof(createUpdateManager));
			MessageBoxService = messageBoxService ?? throw new ArgumentNullException(nameof(messageBoxService));
			ModalDialogService = modalDialogService ?? throw new ArgumentNullException(nameof(modalDialogService));
			LicenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
			if (loggerFactory is null) throw new ArgumentNullException(nameof(loggerFactory));
			Logger = loggerFactory.CreateLogger(LogCategory.UpdateApplication);
			Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		/// <summary>
		/// With no deployment configuration file nothing can be checked, and a running check blocks
		/// another one.
		/// </summary>
		public bool CanCheckForUpdates => DeploymentConfiguration.DeploymentConfigurationFileExists && !UpdateInProgress;
		private bool UpdateInProgress => Interlocked.Read(ref m_UpdateInProgress) == 1;

		public void CheckForUpdates()
		{
			CheckForUpdates(null);
		}

		public void CheckForUpdates(DeploymentUpdateMode? updateMode)
		{
			// A missing or unreadable configuration ends the call with an info log before the
			// in-progress flag is taken, so there is nothing to release.
			if (!DeploymentConfiguration.TryLoadFromFile(DeploymentConfiguration.DeploymentConfigurationFilePath, out var deploymentConfiguration, out var exception))
			{
				Logger.Info($"Deployment configuration file '{DeploymentConfiguration.DeploymentConfigurationFilePath}' could not be loaded. Error: '{exception.Message}");
				return;
			}

			// Only one instance update at a time
			if (!StartCheckForUpdate()) return;

			// Override the update mode with the mode from 'options' if set
			if (updateMode is not null)
				deploymentConfiguration.UpdateMode = (DeploymentUpdateMode)updateMode;

			// Start the update process
			_ = Dispatcher.InvokeAsync(async () =>
			{
				// The task from InvokeAsync is discarded, so failures have to be handled inside
				// CheckForUpdatesAsync.
				await CheckForUpdatesAsync(deploymentConfiguration);
			});
		}

		/// <summary>
		/// Tests CanCheckForUpdates, then swaps the flag from 0 to 1 atomically; if two callers
		/// pass the first test together, only the one whose exchange sees 0 gets true.
		/// </summary>
		private bool StartCheckForUpdate()
		{
			return CanCheckForUpdates && 
				Interlocked.CompareExchange(ref m_UpdateInProgress, 1, 0) == 0;
		}

		private void StopCheckForUpdate()
		{
			Interlocked.CompareExchange(ref m_UpdateInProgress, 0, 1);
		}

		private async Task CheckForUpdatesAsync(DeploymentConfiguration deploymentConfiguartion)
		{
			try
			{
				Logger.Info($"Creating update manager.");
				// Created from the feed URL or path in the configuration and disposed when the
				// block ends, including on the early returns below.
				using (var updateManager = CreateUpdateManager(deploymentConfiguartion.SquirrelUrlOrPath))
				{
					Logger.Info($"Checking for updates.");

					UpdateInfo? updateInfo = null;
					// A using statement accepts a null resource, so outside Manual mode no wait
					// cursor is created and nothing is disposed.
					using (deploymentConfiguartion.UpdateMode == DeploymentUpdateMode.Manual ? new WaitCursor() : null)
					{
						updateInfo = await updateManager.CheckForUpdate();
					}
					
					// A null result and an empty release list both mean the client is up to date;
					// only Manual mode tells the user.
					if (updateInfo is null || updateInfo.ReleasesToApply.Count == 0)
					{
						Logger.Info($"No updates found.");
						if (deploymentConfiguartion.UpdateMode == DeploymentUpdateMode.Manual)
							MessageBoxService?.Show(UIStrings.HaveLatestVersion, UIStrings.CheckForUpdates, MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return;
					}

					Logger.Info($"{updateInfo.ReleasesToApply.Count} update(s) available to apply.");

					// Silent mode installs without asking, then announces the new version through
					// the event and the taskbar instead of restarting.
					if (deploymentConfiguartion.UpdateMode == DeploymentUpdateMode.Silent)
					{
						Logger.Info($"Silent update started...");
						await updateManager.UpdateApp();
						Logger.Info($"Silent update completed.");
						ShowUpdateWasInstalled(updateInfo.FutureReleaseEntry.Version.ToString());
						return;
					}

					// We have updates to apply, prompt user
					var title = LicenseProvider.License.ProductName;
					if (!string.IsNullOrWhiteSpace(deploymentConfiguartion.Title)) title = deploymentConfiguartion.Title;
					var viewModel = new UpdateAvailableDialogViewModel(updateManager, Dispatcher, updateInfo, title);
					var updateChoice = ModalDialogService!.ShowDialog(viewModel);
					// Only an explicit false counts as a refusal, so a null dialog result still
					// restarts when ReleaseEntry is set. ReleaseEntry stays null when the install
					// failed or never ran.
					if (false == updateChoice || viewModel.ReleaseEntry is null)
					{
						Logger.Info($"User cancelled update.");
						return;
					}

					Logger.Info($"Update '{viewModel.ReleaseEntry.Version}' available.");
					RestartApplication();
				}

			}
			catch (Exception ex)
			{
				// Errors are only logged here; the finally block still clears the in-progress
				// flag.
				Logger.Error(ex, string.Format(UIStrings.UpdateErrorMessage, ex.Message));
			}
			finally
			{
				StopCheckForUpdate();
			}
		}

		/// <summary>
		/// Raises UpdateAvailable and gives the window's taskbar entry a description, an overlay
		/// icon and a thumbnail button whose click runs RestartApplication and then hides the
		/// button.
		/// </summary>
		public void ShowUpdateWasInstalled(string newVersion)
		{
			UpdateAvailable?.Invoke(this, new UpdateAvailableEventArgs(newVersion));
			Window.TaskbarItemInfo = new TaskbarItemInfo
			{
				Description = string.Format(UIStrings.ClientUpdateInstalled, newVersion),
				Overlay = ResourceHelper.LoadImage("lookUpdateAvailableIcon", "lookUnknownImage"),
				ThumbButtonInfos = new ThumbButtonInfoCollection
				{
					new ThumbButtonInfo
					{
						DismissWhenClicked = true,
						Command = new DelegateCommand(RestartApplication),
						ImageSource = ResourceHelper.LoadImage("lookRestartWhiteIcon", "lookUnknownImage"),
						Description = UIStrings.ClientUpdateRestart
					}
				}
			};
		}

		/// <summary>
		/// Registers this executable with the current arguments to start after this process exits,
		/// then shuts the application down. For a command line "C:\app\client.exe" -i "a b",
		/// removing the quoted first argument leaves -i "a b", which is then escaped to -i \"a b\".
		/// </summary>
		public async void RestartApplication()
		{
			try
			{
				// Get our exe name 
				var ourExeName = Path.GetFileName(Assembly.GetEntryAssembly()?.Location);

				// Get the command line arguments minus the exe name
				var arguments = Environment.CommandLine.Replace("\"" + Environment.GetCommandLineArgs()[0] + "\"", "");

				// Escape any quotes in the arguments
				arguments = arguments.Replace("\"", "\\\"");

				Logger.Info($"Restarting '{ourExeName}' with args '{arguments}'.");

				// Restart the app when it exits
				await UpdateManager.RestartAppWhenExited(exeToStart: ourExeName, arguments: arguments);

				// Exit this app instance
				Logger.Info($"Initiating shutdown...");
				System.Windows.Application.Current?.Shutdown();
				Logger.Info($"Exiting...");
			}			
			catch (Exception ex)
			{
				// Any failure here, including the restart registration, is shown in a message box
				// rather than logged.
				MessageBoxService.Show(ex.Message, "Unable to restart application", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
	}
}
