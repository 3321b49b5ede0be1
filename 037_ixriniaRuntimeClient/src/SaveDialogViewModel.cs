/*
 * Turns the save prompt's button commands into a SaveDialogResult. The flags passed to the
 * constructor decide which of the first two commands can run.
 */
namespace ixrinia.RuntimeClient
{
	using ixrinia.Utilities.UI;

	public class SaveDialogViewModel
	{
		public SaveDialogResult SaveDialogResult { get; private set; }

		public DelegateCommand DontSaveCommand { get; private set; }
		public DelegateCommand SaveCommand { get; private set; }
		public DelegateCommand CancelCommand { get; private set; }

		public SaveDialogViewModel(EnabledButtons enabledButtons)
		{
			// Starts as Cancel, so the result stays Cancel unless a command runs.
			this.SaveDialogResult = SaveDialogResult.Cancel;

			DontSaveCommand = new DelegateCommand(obj =>
			   {
				   this.SaveDialogResult = SaveDialogResult.DontSave;
			   },
			   obj =>
			   {
				   // The can-execute check reads the flags captured at construction, so the
				   // enabled buttons are fixed for the dialog's lifetime.
				   return enabledButtons.HasFlag(EnabledButtons.DontSave);
			   });

			SaveCommand = new DelegateCommand(obj =>
			  {
				  this.SaveDialogResult = SaveDialogResult.Save;
			  },
			  obj =>
			  {
				  return enabledButtons.HasFlag(EnabledButtons.Save);
			  });

			// No can-execute predicate is passed for Cancel, unlike the other two commands.
			CancelCommand = new DelegateCommand(obj =>
			  {
				  this.SaveDialogResult = SaveDialogResult.Cancel;
			  });
		}

	}
}
