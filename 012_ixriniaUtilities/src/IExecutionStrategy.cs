namespace ixrinia.Utilities
{
	/// <summary>
	/// How a CommandBehaviorBinding acts when its event fires: run the command or the action.
	/// </summary>
	public interface IExecutionStrategy
	{
		CommandBehaviorBinding Behavior { get; set; }

		void Execute(object parameter);
	}
}
