namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Whether a CommonFileDialog opens or saves a file.
	/// </summary>
	public enum FileDialogAction
	{
		Open,
		Save,
		OpenFile = Open,
	}
}
