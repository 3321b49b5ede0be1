using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// Viewmodel class used by the <see cref="Panel"/> user control.
	/// </summary>
    public class PanelViewModel : ControlViewModel<IPanelField>
    {
		#region Constructors
		/// <summary>
		/// Constructor, requiring a form viewmodel and a field.
		/// </summary>
		/// <param name="form">Form viewmodel used by this control.</param>
		/// <param name="field">Corresponding field object this viewmodel instance wraps around.</param>
		public PanelViewModel(FormViewModel form, IPanelField field) : base(form, field)
		{
			// Child controls are wrapped with this panel as their parent, so the children share
			// the form viewmodel.
			Children  = new ChildControlCollection(form, this, field.Children);
			OnClick = new DelegateCommand(p => Field.Click());
            OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
            OnDrop = new DelegateCommand(FireOnDrop);
            OnMouseEnter = new DelegateCommand(p => TriggerEvent("OnMouseEnter", Field.OnMouseEnter));
			OnMouseExit = new DelegateCommand(p => TriggerEvent("OnMouseExit", Field.OnMouseExit));
		}

		#endregion

		#region Bindable properties

		/// <summary>
		/// Indicates whether the control is capable of receiving dragged files or not.
		/// </summary>
		public bool AllowDrop { get { return Field.AllowDrop; } }

		/// <summary>
		/// Indicates the background color of the control.
		/// </summary>
		public Brush BackColor
		{
			get
			{
				if (Field.BackStyle == BackStyle.Transparent)
					return Brushes.Transparent;

				LookColor color = Field.BackColor;

				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates the border color of the control.
		/// </summary>
		public Color BorderColor
		{
			get
			{
				LookColor color = Field.BorderColor;

				return color?.ToMediaColor() ?? Colors.Black;
			}
		}

		/// <summary>
		/// Indicates the border style of the control.
		/// </summary>
		public BorderStyle BorderStyle
		{
			get { return Field.BorderStyle; }
		}

		/// <summary>
		/// Indicates the border width of the control.
		/// </summary>
		public double BorderWidth
		{
			get { return Field.BorderWidth; }
		}

		/// <summary>
		/// Indicates whether the control is enabled or not.
		/// </summary>
		public bool Enabled { get { return Field.Enabled; } }

		/// <summary>
		/// Command to handle the Click event of a button.
		/// </summary>
		public DelegateCommand OnClick { get; }

        /// <summary>
        /// Command to handle the DblClick event of a button.
        /// </summary>
        public DelegateCommand OnDblClick { get; }

        /// <summary>
        /// Command to handle the Drop event of a button.
        /// </summary>
        public DelegateCommand OnDrop { get; }

		/// <summary>
		/// Command to handle the MouseEnter event of a button.
		/// </summary>
		public DelegateCommand OnMouseEnter { get; }

		/// <summary>
		/// Command to handle the MouseExit event of a button.
		/// </summary>
		public DelegateCommand OnMouseExit { get; }

		/// <summary>
		/// Indicates the text to be displayed as infotip while the mouse is hovered over this control.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return string.IsNullOrEmpty(Field.ToolTipText) ? null : Field.ToolTipText;
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Handles the files dragged from a source control to a WPF Frame control.
		/// </summary>
		/// <param name="parameter">List of file names.</param>
		private void FireOnDrop(object parameter)
		{
			// The drop parameter is expected as a string array of file names; any other type is
			// treated as no files.
			string[] files = parameter as string[];

			// The previous list is replaced on a valid drop and cleared otherwise, so OnDrop never
			// sees files from an earlier drop.
			if (files != null)
				Field.DroppedFiles = new Collection(files);
			else
				Field.DroppedFiles.Clear();

			// The event fires even when no files were dropped, with an empty list.
			TriggerEvent("OnDrop", Field.OnDrop);
		}
		#endregion
	}
}
