using System;
using System.Windows.Input;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Something that can answer and execute routed commands on behalf of a view, usually a view
	/// model. handled tells whether the sink knew the command.
	/// </summary>
	public interface ICommandSink
	{
		Boolean CanExecuteCommand(ICommand command, Object parameter, out Boolean handled);

		void ExecuteCommand(ICommand command, Object parameter, out Boolean handled);
	}
}
