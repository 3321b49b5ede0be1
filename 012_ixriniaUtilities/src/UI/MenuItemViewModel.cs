using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// A menu or toolbar entry that views bind to. Text may hold a "{0}" that TextArgument fills
	/// (Header is the text shown); IconSource is a resource key such as "{lookSaveImage}", or Icon
	/// holds a ready element.
	/// </summary>
	public class MenuItemViewModel : ObservableObject, IMenuItemViewModel
	{
		private string m_Name;
		private string m_Text;
		private string m_TextArgument;
		private string m_ToolTip;
		private string m_InputGestureText;
		private ObservableCollection<IMenuItemViewModel> m_Children = new ObservableCollection<IMenuItemViewModel>();
		private ICommand m_Command;
		private CommandBinding m_CommandBinding;
		private object m_CommandParameter;
		private string m_IconSource;
		private object m_Icon;
		private bool m_IsVisible = true;
		private bool m_IsCheckable;
		private bool m_IsChecked;

		public string Name
		{
			get => m_Name;
			set => SetProperty(ref m_Name, value);
		}

		public string Text
		{
			get => m_Text;
			set => SetProperty(ref m_Text, value, nameof(Text), nameof(Header));
		}

		public string TextArgument
		{
			get => m_TextArgument;
			set => SetProperty(ref m_TextArgument, value, nameof(TextArgument), nameof(Header));
		}

		/// <summary>
		/// Text with TextArgument put in place of "{0}".
		/// </summary>
		public string Header
		{
			get
			{
				if (m_TextArgument == null || m_Text == null || m_Text.IndexOf("{0}", StringComparison.Ordinal) < 0)
					return m_Text;
				return String.Format(CultureInfo.CurrentCulture, m_Text, m_TextArgument);
			}
		}

		public string ToolTip
		{
			get => m_ToolTip;
			set => SetProperty(ref m_ToolTip, value);
		}

		public string InputGestureText
		{
			get => m_InputGestureText;
			set => SetProperty(ref m_InputGestureText, value);
		}

		public ObservableCollection<IMenuItemViewModel> Children
		{
			get => m_Children;
			set => SetProperty(ref m_Children, value ?? new ObservableCollection<IMenuItemViewModel>());
		}

		public ICommand Command
		{
			get => m_Command;
			set => SetProperty(ref m_Command, value);
		}

		public CommandBinding CommandBinding
		{
			get => m_CommandBinding;
			set => SetProperty(ref m_CommandBinding, value);
		}

		public object CommandParameter
		{
			get => m_CommandParameter;
			set => SetProperty(ref m_CommandParameter, value);
		}

		public string IconSource
		{
			get => m_IconSource;
			set => SetProperty(ref m_IconSource, value);
		}

		/// <summary>
		/// An element shown as the icon (for example an Image); when null, the image under
		/// IconSource is shown.
		/// </summary>
		public object Icon
		{
			get => m_Icon;
			set => SetProperty(ref m_Icon, value);
		}

		ImageSource IMenuItemViewModel.Icon => (m_Icon as System.Windows.Controls.Image)?.Source ?? ResourceHelper.LoadImage(m_IconSource);

		public virtual bool IsSeparator => false;

		public virtual bool IsHeader => false;

		public bool IsVisible
		{
			get => m_IsVisible;
			set => SetProperty(ref m_IsVisible, value, nameof(IsVisible), nameof(Visibility));
		}

		public Visibility Visibility => m_IsVisible ? Visibility.Visible : Visibility.Collapsed;

		public bool IsCheckable
		{
			get => m_IsCheckable;
			set => SetProperty(ref m_IsCheckable, value);
		}

		public bool IsChecked
		{
			get => m_IsChecked;
			set => SetProperty(ref m_IsChecked, value);
		}

		public virtual FontWeight FontWeight => FontWeights.Normal;

		/// <summary>
		/// This item or the first descendant whose Name is name (exact match), or null.
		/// </summary>
		public IMenuItemViewModel Find(string name)
		{
			if (m_Name == name)
				return this;

			return m_Children?.Select(child => child?.Find(name)).FirstOrDefault(found => found != null);
		}

		public override string ToString() => Header ?? Name ?? base.ToString();
	}

	/// <summary>
	/// A separator line between menu or toolbar entries.
	/// </summary>
	public class SeparatorViewModel : MenuItemViewModel
	{
		public override bool IsSeparator => true;
	}

	/// <summary>
	/// A bold caption inside a menu that groups the entries below it; it has no command.
	/// </summary>
	public class HeaderViewModel : MenuItemViewModel
	{
		public override bool IsHeader => true;

		public override FontWeight FontWeight => FontWeights.Bold;
	}

	/// <summary>
	/// A toolbar button; Text serves as its tooltip.
	/// </summary>
	public class ToolBarItemViewModel : MenuItemViewModel
	{
	}

	/// <summary>
	/// A toolbar button that stays pressed while IsChecked.
	/// </summary>
	public class ToggleToolBarItemViewModel : ToolBarItemViewModel
	{
		public ToggleToolBarItemViewModel()
		{
			IsCheckable = true;
		}
	}
}
