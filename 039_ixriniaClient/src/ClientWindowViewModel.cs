/*
 * The client window view model adds an update check to the base runtime window commands. It holds
 * the injected deployment updater. After the base registrations, it binds the CheckForUpdates
 * command on the default session's command sink to the updater's availability flag and update
 * method.
 */
using System;
using ixrinia.Utilities.UI;
using System.Windows;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Deployment;

namespace ixrinia.Client
{
    /// <summary>
    /// View model for the client window.
    /// </summary>
    public class ClientWindowViewModel : RuntimeWindowViewModel
    {
        private IDeploymentClientUpdater DeploymentClientUpdater { get; }

        public ClientWindowViewModel(IRuntimeSolution solution
            , Lazy<MultiSessionViewModel> multiSessionViewModel
            , IDeploymentClientUpdater deploymentClientUpdater)
        : base(solution, multiSessionViewModel)
        {
            // A null updater is rejected here so the command lambdas below never dereference null.
            DeploymentClientUpdater = deploymentClientUpdater ?? 
                                      throw new ArgumentNullException(nameof(deploymentClientUpdater));
        }

        protected override void RegisterCommands()
        {
            base.RegisterCommands();

            MultiSessionViewModel.DefaultSession.CommandSink.RegisterCommand(
                RuntimeCommands.CheckForUpdates,
                param =>
                {
                    // This is re-evaluated whenever command availability is queried, so the
                    // command follows the updater's current state.
                    return DeploymentClientUpdater.CanCheckForUpdates;
                },
                param =>
                {
                    DeploymentClientUpdater.CheckForUpdates(DeploymentUpdateMode.AutoUpdateIfAllowed);
                });
        }
    }
}
