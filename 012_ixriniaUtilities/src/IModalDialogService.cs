using System;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Shows the view of a view model as a modal dialog and returns its DialogResult.
	/// </summary>
	public interface IModalDialogService
	{
		bool? ShowDialog<TDialogViewModel>(TDialogViewModel viewModel) where TDialogViewModel : class;

		bool? ShowDialog<TDialogViewModel>(TDialogViewModel viewModel, Action<IModalWindowView, TDialogViewModel> onDialogClose) where TDialogViewModel : class;
	}
}
