using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The script InputBox: a title, a prompt and the value typed.
	/// </summary>
	public class InputBoxDialogViewModel : ObservableObject
	{
		private string m_Value;

		public string Title { get; set; }

		public string Prompt { get; set; }

		public string Value
		{
			get => m_Value;
			set => SetProperty(ref m_Value, value);
		}
	}
}
