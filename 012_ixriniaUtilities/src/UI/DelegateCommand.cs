using System;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// A command whose sole purpose is to 
	/// relay its functionality to other
	/// objects by invoking delegates. The
	/// default return value for the CanExecute
	/// method is 'true'.
	/// </summary>
	public class DelegateCommand : DelegateCommand<object>
	{
		/// <summary>
		/// The command parameter is ignored.
		/// </summary>
		public DelegateCommand(Action executeMethod) : base(o => executeMethod())
		{
		}

		/// <summary>
		/// Both delegates ignore the command parameter.
		/// </summary>
		public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) : base(o => executeMethod(), o => canExecuteMethod())
		{
		}

		public DelegateCommand(Action<object> executeMethod) : base(executeMethod)
		{
		}

		/// <summary>
		/// Execute receives the parameter, but the can-execute check ignores it.
		/// </summary>
		public DelegateCommand(Action<object> executeMethod, Func<bool> canExecuteMethod)
			: base(executeMethod, o => canExecuteMethod())
		{
		}

		public DelegateCommand(Action<object> executeMethod, Func<object, bool> canExecuteMethod)
			: base(executeMethod, canExecuteMethod)
		{
		}
	}
}
