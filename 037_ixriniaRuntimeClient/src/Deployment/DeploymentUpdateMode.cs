namespace ixrinia.RuntimeClient.Deployment
{
	/// <summary>
	/// How a deployed client takes a newer release (the updateMode attribute of deployment.config).
	/// </summary>
	public enum DeploymentUpdateMode
	{
		/// <summary>
		/// Checked at start and on request; the user is asked before a release is installed.
		/// </summary>
		AutoUpdateIfAllowed,

		/// <summary>
		/// Checked only when the user asks; the user is told when there is nothing newer.
		/// </summary>
		Manual,

		/// <summary>
		/// Checked at start and installed without asking; the restart is left to the user.
		/// </summary>
		Silent,

		/// <summary>
		/// The check a deployment's own menu asks for (SmartFrame): as <see cref="AutoUpdateIfAllowed"/>.
		/// </summary>
		Deploy = AutoUpdateIfAllowed,
	}
}
