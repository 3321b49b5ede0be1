using System;

namespace ixrinia.Utilities
{
	/// <summary>
	/// A view that ModalDialogService shows as a modal dialog.
	/// </summary>
	public interface IModalWindowView : IView
	{
		bool? DialogResult { get; set; }

		event EventHandler Closed;

		bool? ShowDialog();

		void Close();
	}
}
