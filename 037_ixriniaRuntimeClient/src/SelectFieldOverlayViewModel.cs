using System;
using System.Windows.Input;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The field picked on the session's screen (null when picking was cancelled), with the grid
	/// cell when the field is a grid.
	/// </summary>
	public class SelectFieldEventArgs : EventArgs
	{
		public SelectFieldEventArgs(IField field, object cell)
		{
			Field = field;
			Cell = cell;
		}

		public IField Field { get; }

		public object Cell { get; }
	}

	/// <summary>
	/// Overlay of the session view while the user picks a field of the screen (for the inspector
	/// or the transaction recorder). The view reports the field clicked, or a cancel.
	/// </summary>
	public class SelectFieldOverlayViewModel : ViewModelBase
	{
		public SelectFieldOverlayViewModel()
		{
			SelectFieldCommand = new DelegateCommand<IField>(field => SelectField(field, null));
			CancelCommand = new DelegateCommand(Cancel);
		}

		public event EventHandler<SelectFieldEventArgs> FieldSelected;

		public ICommand SelectFieldCommand { get; }

		public ICommand CancelCommand { get; }

		public void SelectField(IField field, object cell)
		{
			FieldSelected?.Invoke(this, new SelectFieldEventArgs(field, cell));
		}

		public void Cancel()
		{
			FieldSelected?.Invoke(this, new SelectFieldEventArgs(null, null));
		}
	}
}
