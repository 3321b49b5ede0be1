/*
 * Opens the native deployment wizard from the IDE as a dialog, initialising the unmanaged runtime
 * client first.
 */
using ixrinia.NativeRuntimeClient;

namespace ixrinia.IDE.NativeTools
{
	public class DeploymentWizard
	{
        /// <summary>
        /// Runs once before the type's first use, so the runtime client is initialised before any
        /// wizard is built.
        /// </summary>
        static DeploymentWizard()
        {
           NativeRuntimeClient.Runtime.InitialiseUnmanagedRuntimeClient();
        }

		public static void ShowDialog()
		{
            global::ixrinia.NativeTools.DeploymentWizard deploy = new global::ixrinia.NativeTools.DeploymentWizard();
            deploy.ShowDialog();
		}
	}
}
