/*
 * Supplies a tab view model whose properties are almost all fixed values: no caption, no children,
 * null commands, black text, a transparent background, IsNewTab true and the tooltip "Add new
 * tab". Only Width and Height can be set, and Parent keeps the TabControlViewModel given to the
 * constructor. The class declares no base type, so no property change is ever announced.
 */
using ixrinia.Fields;
using ixrinia.Utilities.UI;
using System.Windows;

namespace ixrinia.WpfControls
{
	public class NewTabPageViewModel
	{
		/// <summary>
		/// The parent is stored as given, with no null check.
		/// </summary>
		public NewTabPageViewModel(TabControlViewModel parent)
		{
			this.Parent = parent;
		}

		public bool AllowDrop => false;
		public System.Windows.Media.Brush BackColor => System.Windows.Media.Brushes.Transparent;
		public System.Windows.Media.Color BorderColor => System.Windows.Media.Colors.Black;
		public BorderStyle BorderStyle => BorderStyle.None;
		public double BorderWidth => 0;

		public string Caption => null;
		public System.Collections.Generic.IList<ControlViewModelBase> Children => null;
		public bool Enabled => true;
		public System.Windows.Media.Brush ForeColor => System.Windows.Media.Brushes.Black;

		/// <summary>
		/// Width and Height are plain auto-properties; setting them raises no change notification.
		/// </summary>
		public double Height { get; set; }

		public System.Windows.Media.Brush HoverColor => System.Windows.Media.Brushes.Black;

		public string HoverImage => null;

		public int Index => 0;

		public bool IsNewTab => true;

		/// <summary>
		/// Each read calls Material.CreateBrush again with a null first argument and the primary
		/// color; the last argument is 0 here, 0.95 for hover and 0.8 for pressed.
		/// </summary>
		public System.Windows.Media.Brush MaterialBrush => Material.CreateBrush(null, Material.PrimaryColor, 0);
		public System.Windows.Media.Brush MaterialHoverBrush => Material.CreateBrush(null, Material.PrimaryColor, 0.95);
		public System.Windows.Media.Brush MaterialPressedBrush => Material.CreateBrush(null, Material.PrimaryColor, 0.8);
		public string NormalImage => null;

		/// <summary>
		/// All five commands are null, so a binding to them finds no command to run.
		/// </summary>
		public DelegateCommand OnClick => null;

		public DelegateCommand OnDblClick => null;

		public DelegateCommand OnDrop => null;

		public DelegateCommand OnMouseEnter => null;

		public DelegateCommand OnMouseExit => null;

		public TabControlViewModel Parent { get; }

		public string Picture => null;

		public PictureAlignment PictureAlignment => PictureAlignment.TopLeft;

		public PictureColor PictureColor => PictureColor.Normal;

		public double PictureOpacity => 1.0;

		public PictureQuality PictureQuality => PictureQuality.None;

		public PictureSize PictureSize => PictureSize.Normal;

		public PictureTile PictureTile => PictureTile.None;

		public System.Windows.Media.Brush SelectedForeColor => System.Windows.Media.Brushes.Black;
		public string SelectedImage => null;
		public System.Windows.Media.Brush TabColor => null;
		public int TabImageWidth => 0;
		public int TabImageHeight => 0;
		public System.Windows.Visibility TabImageVisibility => Visibility.Visible;
		public string ToolTipText => "Add new tab";
		public System.Windows.Visibility Visible => Visibility.Visible;
		public double Width { get; set; }
	}
}
