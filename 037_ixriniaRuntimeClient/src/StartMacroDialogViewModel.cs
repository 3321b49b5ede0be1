namespace ixrinia.RuntimeClient
{
    using System.Collections.Generic;
    using System.Linq;
    using ixrinia.Repository.Interfaces;
    using ixrinia.Utilities;

	/// <summary>
	/// The editable text is split into a runnable name and a label or function, and Run is enabled
	/// only when the name matches a listed runnable.
	/// </summary>
	public class StartMacroDialogViewModel : ViewModelBase
	{
		/// <summary>
		/// Gets the runnables.
		/// </summary>
		/// <value>
		/// The runnables, ordered by name.
		/// </value>
		public IEnumerable<IRunnable> Runnables { get; }

		/// <summary>
		/// Gets or sets the selected runnable. This contains the runnable name and then any appended function or
		/// file routine label to run.
		/// </summary>
		/// <value>
		/// The runnable.
		/// </value>
		public string RunnableAndLabel
		{
			get
			{
				var runnableAndLabel = Runnable;
				// Example: runnable "Main" with label "Start" gives "Main.Start"; with no label it
				// gives "Main".
				if (!string.IsNullOrEmpty(LabelOrFunction)) runnableAndLabel += "." + LabelOrFunction;
				return runnableAndLabel;
			}
			set
			{
				ixrinia.Runtime.Runnable.SplitRunnableName(value, out var runnableName, out var labelOrFunction);
				Runnable = runnableName;
				LabelOrFunction = labelOrFunction;
				// IsRunEnabled is computed, so its change is raised here after the name is split.
				OnPropertyChanged(nameof(IsRunEnabled));
			}
		}

		public string Runnable { get; set; }

		public string LabelOrFunction { get; set; }

		public bool IsRunEnabled => Runnables.Any(r => r.Name == Runnable);

		public StartMacroDialogViewModel(ixrinia.Repository.Interfaces.IRunnableManager runnableManager)
		{
			var runnables = runnableManager.Runnables.OrderBy(r => r.Name).ToList();
			Runnables = runnables;
			// Preselects the first runnable by name; with no runnables the text is null and Run
			// stays disabled.
			RunnableAndLabel = runnables.FirstOrDefault()?.Name;
		}
	}
}
