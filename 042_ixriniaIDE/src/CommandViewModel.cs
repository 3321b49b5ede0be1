/*
 * Holds one command string for binding and raises a change notification only when a different
 * value is assigned.
 */
namespace ixrinia.IDE
{
	using ixrinia.Utilities;

	public class CommandViewModel : ObservableObject
	{
		private string m_Command;

		public CommandViewModel(string command)
		{
			this.m_Command = command;
		}

		public string Command
		{
			get => this.m_Command;

			set
			{
				if (value != this.m_Command)
				{
					this.m_Command = value;
					this.OnPropertyChanged(nameof(Command));
				}
			}
		}
	}
}
