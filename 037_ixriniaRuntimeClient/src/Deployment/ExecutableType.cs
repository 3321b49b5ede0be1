namespace ixrinia.RuntimeClient.Deployment
{
	/// <summary>
	/// What a desktop shortcut starts: one of the two client programs or any other program.
	/// </summary>
	public enum ExecutableType
	{
		Smartclient,
		Smartframe,
		Custom,
	}
}
