using System;

namespace ixrinia.Utilities
{
	/// <summary>
	/// A view that ModelessDialogService shows once per Name and brings forward when shown again.
	/// </summary>
	public interface IModelessWindowView : IView
	{
		string Name { get; }

		bool IsLoaded { get; }

		bool IsVisible { get; }

		event EventHandler Closed;

		bool Focus();

		void Close();
	}
}
