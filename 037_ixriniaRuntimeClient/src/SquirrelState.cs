namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The install event Squirrel starts the client for (--squirrel-install, --squirrel-firstrun, ...),
	/// or None for a normal start.
	/// </summary>
	public enum SquirrelState
	{
		None,
		Install,
		FirstRun,
		Updated,
		Obsolete,
		Uninstall,
	}
}
