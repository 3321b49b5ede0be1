namespace ixrinia.Utilities
{
	/// <summary>
	/// Shows the view of a view model as a modeless window.
	/// </summary>
	public interface IModelessDialogService
	{
		void Show<TDialogViewModel>(TDialogViewModel viewModel) where TDialogViewModel : class;
	}
}
