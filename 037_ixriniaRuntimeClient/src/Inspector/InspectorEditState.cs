namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// Whether the value of the selected inspector row is being edited in place.
	/// </summary>
	public enum InspectorEditState
	{
		None,
		Editing,
	}
}
