/*
 * Defines a routed UI command owned by the DesignerCommands type, optionally binding one key
 * gesture to it when constructed.
 */
using System.Windows.Input;

namespace ixrinia.Designer;

public class DesignerCommand : RoutedUICommand {
	#region Constructors and Destructors

	public DesignerCommand() {
	}

	public DesignerCommand(string text, string description) : base(text, description, typeof(DesignerCommands)) {
	}

	public DesignerCommand(string text, string description, KeyGesture gesture) : base(text, description, typeof(DesignerCommands)) {
		InputGestures.Add(gesture);
	}

	#endregion
}
