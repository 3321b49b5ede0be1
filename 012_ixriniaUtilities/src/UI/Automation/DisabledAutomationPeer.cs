using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using ixrinia.Utilities;

namespace ixrinia.Utilities.UI.Automation
{
    /// <summary>
    /// A custom <see cref="AutomationPeer"/> implementation used to reduce the number of
    /// UI Automation nodes exposed when automation peers are not enabled.
    /// </summary>
    public class DisabledAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// False unless switched on by the app setting or the command-line switch; read once for
        /// the process.
        /// </summary>
        private static bool EnableAutomationPeers { get; }

        static DisabledAutomationPeer()
        {
            if (Assembly.GetEntryAssembly() != null)
            {
                // Open the entry assembly's configuration file.
                ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
            }

            // The setting is applied only when it parses as a boolean; otherwise the default of
            // false stays.
            if (ConfigurationManager.AppSettings.TryGetBoolean("EnableAutomationPeers", out var enableAutomationPeers))
            {
                EnableAutomationPeers = enableAutomationPeers;
            }

            // The first element is the executable path, so it is skipped.
            var commandLineArgs = Environment.GetCommandLineArgs().Skip(1).ToArray();
            // The command-line switch can only turn automation on, overriding a false setting.
            if (commandLineArgs.Any(arg => arg.Equals("--EnableAutomationPeers", StringComparison.OrdinalIgnoreCase)))
            {
                EnableAutomationPeers = true;
            }
        }

        /// <summary>
        /// Returns a disabled automation peer unless automation peers are enabled in the
        /// application settings or on the command line.
        /// </summary>
        /// <param name="owner">The element the automation peer is created for.</param>
        /// <param name="createAutomationPeerCallback">A delegate that creates the element's
        /// regular automation peer.</param>
        /// <returns>A new <see cref="DisabledAutomationPeer"/> instance, or the peer created
        /// by the callback.</returns>
        public static AutomationPeer CreateAutomationPeer(FrameworkElement owner, Func<AutomationPeer> createAutomationPeerCallback)
        {
            if (!EnableAutomationPeers)
            {
                return new DisabledAutomationPeer(owner);
            }

            return createAutomationPeerCallback.Invoke();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisabledAutomationPeer" /> class.
        /// </summary>
        /// <param name="owner">The instance of the owner FrameworkElement containing the
        /// AutomationProperties.</param>
        public DisabledAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the element associated with the automation peer.
        /// </summary>
        /// <returns>
        /// The name of the element associated with the automation peer.
        /// </returns>
        protected override string GetNameCore()
        {
            return nameof(DisabledAutomationPeer);
        }

        /// <summary>
        /// Gets the control type of the element that is associated with the automation peer.
        /// </summary>
        /// <returns>
        /// The control type.
        /// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a custom control so the node carries no built-in control pattern.
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Gets the collection of child elements of the
        /// <see cref="System.Windows.Automation.Peers.AutomationPeer"/> that
        /// represents the associated UI element.
        /// </summary>
        /// <returns>
        /// An empty list.
        /// </returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Don't create children.
            return new List<AutomationPeer>();
        }
    }
}
