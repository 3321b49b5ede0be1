namespace ixrinia.NativeRuntimeClient
{
	/// <summary>
	/// Data of the runtime window's error dialog (ErrorDialog.xaml): a title, what was being done and the exception message.
	/// </summary>
	public class ErrorDialogViewModel
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string ErrorMessage { get; set; }
	}
}
