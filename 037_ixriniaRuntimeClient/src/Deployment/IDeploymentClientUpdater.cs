using System;

using Squirrel;

namespace ixrinia.RuntimeClient.Deployment
{
	/// <summary>
	/// Makes the update manager for a release location (a URL or a folder).
	/// </summary>
	public delegate IUpdateManager CreateUpdateManager(string urlOrPath);

	/// <summary>
	/// Checks the deployment's release location for a newer client and installs it.
	/// </summary>
	public interface IDeploymentClientUpdater
	{
		event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

		bool CanCheckForUpdates { get; }

		/// <summary>
		/// Checks with the update mode of deployment.config.
		/// </summary>
		void CheckForUpdates();

		/// <summary>
		/// Checks with <paramref name="updateMode"/> in place of the configured mode when it is set.
		/// </summary>
		void CheckForUpdates(DeploymentUpdateMode? updateMode);

		void ShowUpdateWasInstalled(string newVersion);

		void RestartApplication();
	}
}
