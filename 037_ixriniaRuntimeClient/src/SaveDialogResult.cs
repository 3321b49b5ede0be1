namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The button that closed the save prompt (SaveDialog).
	/// </summary>
	public enum SaveDialogResult
	{
		DontSave,
		Save,
		Cancel,
	}
}
