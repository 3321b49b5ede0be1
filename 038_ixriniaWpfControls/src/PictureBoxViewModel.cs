/*
 * Adapts a picture-box field for WPF bindings. Most properties read straight through to Field,
 * while a few turn colors, percentages and empty strings into values a view can bind to. User
 * actions arrive as commands, all created once in the constructor. OnClick calls Field.Click, and
 * each other command hands a named event and the field's matching handler value to TriggerEvent.
 * When the field reports a Picture change, the hover, down and disabled pictures that have no path
 * of their own are announced again, because each is built with Picture as a second argument.
 */
using System.Windows.Media;
using System.ComponentModel;

using ixrinia.Fields;
using ixrinia.Configuration;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.WpfControls
{
	public class PictureBoxViewModel : ControlViewModel<IPictureBoxField>
	{
		#region constructor(s)

		public PictureBoxViewModel(FormViewModel form, IPictureBoxField field)
			: base(form, field)
		{
			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnDrop = new DelegateCommand(FireOnDrop);
			OnGotFocus = new DelegateCommand(p => { Form.ActiveControl = this; TriggerEvent("OnGotFocus", Field.OnGotFocus); });
			OnLostFocus = new DelegateCommand(p => TriggerEvent("OnLostFocus", Field.OnLostFocus));
			OnMouseEnter = new DelegateCommand(p => TriggerEvent("OnMouseEnter", Field.OnMouseEnter));
			OnMouseExit = new DelegateCommand(p => TriggerEvent("OnMouseExit", Field.OnMouseExit));
		}

		#endregion

		#region implementation

		public bool AllowDrop => Field.AllowDrop;

		public Brush BackColor
		{
			get
			{
				// A transparent back style overrides any back color. Otherwise a missing color
				// gives a null brush rather than a default one.
				if (Field.BackStyle == BackStyle.Transparent) { return Brushes.Transparent; }
				var backColor = Field.BackColor;
				return backColor is null ? null : backColor.ToSolidColorBrush();
			}
		}

		public Color BorderColor
		{
			get
			{
				var color = Field.BorderColor;
                // Falls back to black when the field has no border color.
                return color is null ? Colors.Black : color.ToMediaColor();
            }
		}

		public BorderStyle BorderStyle => Field.BorderStyle;
		public double BorderWidth => Field.BorderWidth;

		/// <summary>
		/// Picture is passed together with the state picture. The change handler at the end of the
		/// class relies on this link when Picture changes.
		/// </summary>
		public string DisabledPicture => MakeImage(Field.DisabledPicture, Picture);
		public string DownPicture => MakeImage(Field.DownPicture, Picture);

		public bool Enabled => Field.Enabled;

		/// <summary>
		/// The control is focusable if it is a tab stop or takes focus on click. For example,
		/// TabStop false with TakeFocusOnClick true still gives true.
		/// </summary>
		public bool Focusable => Field.TabStop || Field.TakeFocusOnClick;

		public Brush HoverColor
		{
			get
			{
				// The hover color is used only when UseHoverColor is on and a color is set.
				// Otherwise hovering shows the normal BackColor, which may itself be null.
				return
					Field.UseHoverColor && Field.HoverColor is { } hoverColor ? hoverColor.ToSolidColorBrush() :
					BackColor ??
					null;
			}
		}

		public string HoverPicture => MakeImage(Field.HoverPicture, Picture);

		/// <summary>
		/// The control counts as a link when there is hyperlink text, click handler text, or a
		/// buddy key other than the default.
		/// </summary>
		public bool IsHyperlink =>
			!string.IsNullOrEmpty(Field.Hyperlink) ||
			!string.IsNullOrEmpty(Field.OnClick) ||
			Field.BuddyKey != default;

		public DelegateCommand OnClick { get; }

		public DelegateCommand OnDblClick { get; }

		public DelegateCommand OnDrop { get; }

		public DelegateCommand OnGotFocus { get; }

		public DelegateCommand OnLostFocus { get; }

		public DelegateCommand OnMouseEnter { get; }

		public DelegateCommand OnMouseExit { get; }

		public string Picture => MakeImage(Field.Picture);

		public PictureAlignment PictureAlignment => Field.PictureAlignment;
		public PictureColor PictureColor => Field.PictureColor;
		/// <summary>
		/// The field stores opacity as a percentage, and WPF expects a fraction: 75 becomes 0.75.
		/// </summary>
		public double PictureOpacity => Field.PictureOpacity / 100d;

		public PictureQuality PictureQuality => Field.PictureQuality;
		public PictureSize PictureSize => Field.PictureSize;

		public PictureTile PictureTile => Field.PictureTile;
		
		public bool TabStop => Field.TabStop;

		public bool TakeFocusOnClick => Field.TakeFocusOnClick;

		/// <summary>
		/// Empty tooltip text becomes null, so the binding receives null instead of an empty
		/// string.
		/// </summary>
		public string ToolTipText => string.IsNullOrEmpty(Field.ToolTipText) ? null : Field.ToolTipText;

		public bool UseHoverColor => Field.UseHoverColor;
		
		private void FireOnDrop(object parameter)
		{
			// A string array from the drop replaces the dropped-file list, and any other payload
			// clears the old list. This runs before the event is triggered, so the handler never
			// sees files from an earlier drop.
			if (parameter is string[] files) { Field.DroppedFiles = new Collection(files); }
			else { Field.DroppedFiles.Clear(); }
			TriggerEvent("OnDrop", Field.OnDrop);
		}

		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnFieldPropertyChanged(sender, args);
			if (args.PropertyName == nameof(IPictureBoxField.Picture))
			{
				// Only state pictures whose own path is blank or whitespace are announced again,
				// since those are built from Picture.
				if (string.IsNullOrWhiteSpace(Field.HoverPicture)) { OnPropertyChanged(nameof(HoverPicture)); }
				if (string.IsNullOrWhiteSpace(Field.DownPicture)) { OnPropertyChanged(nameof(DownPicture)); }
				if (string.IsNullOrWhiteSpace(Field.DisabledPicture)) { OnPropertyChanged(nameof(DisabledPicture)); }
			}
		}

		#endregion
	}
}
