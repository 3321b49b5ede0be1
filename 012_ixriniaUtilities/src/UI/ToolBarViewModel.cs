using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// A toolbar of menu item view models. Every toolbar made joins AllToolBars; its owner removes
	/// it when it goes away.
	/// </summary>
	public class ToolBarViewModel : ObservableObject
	{
		private string m_Name;
		private IList<MenuItemViewModel> m_Children = new ObservableCollection<MenuItemViewModel>();
		private bool m_IsVisible = true;

		/// <summary>
		/// The toolbars made so far and not yet removed.
		/// </summary>
		public static ObservableCollection<ToolBarViewModel> AllToolBars { get; } = new ObservableCollection<ToolBarViewModel>();

		public ToolBarViewModel()
		{
			AllToolBars.Add(this);
		}

		public string Name
		{
			get => m_Name;
			set => SetProperty(ref m_Name, value);
		}

		public IList<MenuItemViewModel> Children
		{
			get => m_Children;
			set => SetProperty(ref m_Children, value ?? new ObservableCollection<MenuItemViewModel>());
		}

		public bool IsVisible
		{
			get => m_IsVisible;
			set => SetProperty(ref m_IsVisible, value);
		}

		public override string ToString() => Name ?? base.ToString();
	}
}
