using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// Viewmodel class used by the <see cref="MenuButton"/> user control.
	/// </summary>
	public class MenuButtonViewModel : ControlViewModel<IMenuButtonField>
	{
		#region Private fields
		private double? m_ActualWidth;
		private bool    m_IsMouseOver;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor, requiring a form viewmodel and a field.
		/// </summary>
		/// <param name="form">Form viewmodel used by this control.</param>
		/// <param name="field">Corresponding field object this viewmodel instance wraps around.</param>
		public MenuButtonViewModel(FormViewModel form, IMenuButtonField field) : base(form, field)
		{
		}
		#endregion

		#region Bindable properties
		/// <summary>
		/// Indicates the background color of the control.
		/// </summary>
		public Brush BackColor
		{
			get
			{
				// A transparent back style overrides any back colour set on the field, so the
				// colour is never consulted in that case.
				if (Field.BackStyle == BackStyle.Transparent)
					return Brushes.Transparent;

				LookColor color = Field.BackColor;

				// A null colour yields a null brush, leaving the binding to fall back to whatever
				// the view supplies.
				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates whether the control should blink.
		/// </summary>
		public bool Blink
		{
			get { return Field.Blink; }
		}

		/// <summary>
		/// Indicates the border color of the control.
		/// </summary>
		public Color BorderColor
		{
			get
			{
				LookColor color = Field.BorderColor;

				// An unset border colour defaults to black rather than null, since a Color value
				// cannot be null.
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
		/// The <see cref="Caption"/> could have double ampersands, which need to be escaped or otherwise it's going to end up showing only one ampersand.
		/// </summary>
		public string Caption
		{
			get
			{
				// PadRight(1) turns an empty or null-converted caption into a single space, so the
				// caption element keeps a text line height.
				return ConvertMnemonicAndUnderscore(Field.Caption, Field.UseMnemonic)
					.PadRight(1);
			}
		}

		/// <summary>
		/// Indicates the disabled picture.
		/// </summary>
		public string DisabledPicture
		{
			get
			{
				// The disabled picture falls back to the normal picture, which may itself be
				// empty.
				return string.IsNullOrEmpty(Field.DisabledPicture) ? Picture : MakeImage(Field.DisabledPicture);
			}
		}

		/// <summary>
		/// Indicates the picture shown when mouse clicks on this control.
		/// </summary>
		public string DownPicture
		{
			get
			{
				// The pressed picture falls back to the hover picture, which in turn falls back to
				// the normal picture, giving a chain Down, Hover, Picture.
				return string.IsNullOrEmpty(Field.DownPicture) ? HoverPicture : MakeImage(Field.DownPicture);
			}
		}

		/// <summary>
		/// Indicates whether the control is enabled or not.
		/// </summary>
		public bool Enabled { get { return Field.Enabled; } }

		/// <summary>
		/// Indicates whether the display font should be bold or not, as specified by the designer.
		/// </summary>
		public FontWeight FontBold
		{
			get { return Field.FontBold ? FontWeights.Bold : FontWeights.Normal; }
		}

		/// <summary>
		/// Indicates whether the display font should be italic or not, as specified by the designer.
		/// </summary>
		public FontStyle FontItalic
		{
			get { return Field.FontItalic ? FontStyles.Italic : FontStyles.Normal; }
		}

		/// <summary>
		/// Indicates the font family being used for displaying the text.
		/// </summary>
		public FontFamily FontName
		{
			get { return GetFontFamily(); }
		}

		/// <summary>
		/// Indicates the font size being used for displaying the text.
		/// </summary>
		public double FontSize
		{
			get { return ScaleFontSize(GetFontSize()); }
		}

		/// <summary>
		/// Indicates whether the display font should be underlined or not, as specified by the designer.
		/// </summary>
		public TextDecorationCollection FontUnderline
		{
			get { return Field.FontUnderline ? TextDecorations.Underline : null; }
		}

		/// <summary>
		/// Indicates the foreground color of the control.
		/// </summary>
		public Brush ForeColor
		{
			get
			{
				LookColor color = Field.ForeColor;
				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates the hover color to be used for this control while the mouse is over it.
		/// </summary>
		public Brush HoverColor
		{
			get
			{
				LookColor color = Field.HoverColor;
				return color?.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// Indicates the picture to be show when the mouse is over the control.
		/// </summary>
		public string HoverPicture
		{
			get
			{
				return string.IsNullOrEmpty(Field.HoverPicture) ? Picture : MakeImage(Field.HoverPicture);
			}
		}


		/// <summary>
		/// Indicates whether the control should use the <see cref="HoverPicture"/>.
		/// </summary>
		public bool UseHoverPicture
		{
			get
			{
				// The hover picture is used only when the resolved path names a file that exists
				// on disk, so a configured but missing file leaves the normal picture in place.
				return !string.IsNullOrWhiteSpace(HoverPicture) && System.IO.File.Exists(HoverPicture);
			}
		}

		/// <summary>
		/// Indicates the URL this control has to go when it's clicked on.
		/// </summary>
		public string Hyperlink
		{
			get { return Field.Hyperlink; }
		}

		/// <summary>
		/// Indicates the picture to display within this control.
		/// </summary>
		public string Picture
		{
			get { return MakeImage(Field.Picture); }
		}

		/// <summary>
		/// Indicated whether the user can tab anywhere into the control or not.
		/// </summary>
		public bool TabStop { get { return Field.TabStop; } }

		/// <summary>
		/// Indicates whether the control should take the input focus on click.
		/// </summary>
		public bool TakeFocusOnClick
		{
			get { return Field.TakeFocusOnClick; }
		}

		/// <summary>
		/// Indicates the text style to be used with this control.
		/// </summary>
		public TextStyle TextStyle
		{
			get { return Field.TextStyle; }
		}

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

		/// <summary>
		/// Indicates whether the <see cref="HoverColor"/> shall be used or not when the mouse hovers the control.
		/// </summary>
		public bool UseHoverColor
		{
			get { return Field.UseHoverColor; }
		}

		/// <summary>
		/// Indicates whether the mouse is over the control or not.
		/// </summary>
		[Browsable(false)]
		public bool IsMouseOver
		{
			get { return m_IsMouseOver; }
			set
			{
				if (value != IsMouseOver)
				{
					m_IsMouseOver = value;
					// The notification names ForeOrHoverColor, which is not declared in this
					// class; it is raised only when hover colouring is on, so a plain mouse move
					// does not refresh bindings.
					if (UseHoverColor)
						OnPropertyChanged("ForeOrHoverColor");
				}
			}
		}

		/// <summary>
		/// Indicates the menu number for this button, or null if not specified.
		/// </summary>
		public string MenuNumber
		{
			get { return Field.BuddyValue; }
		}

		/// <summary>
		/// Indicates the font size to use for displaying the menu number, if any. It's going to be slightly smaller than the main button's font.
		/// </summary>
		public double MenuNumberFontSize
		{
			// The menu number is drawn one point smaller than the caption before scaling, e.g. a 9
			// point font gives an 8 point number.
			get { return ScaleFontSize(GetFontSize() - 1); }
		}

		/// <summary>
		/// Indicates the brush to use for displaying the <see cref="MenuNumber"/>.
		/// </summary>
		public Brush MenuNumberForeground
		{
			get
			{
				// Foreground and background are deliberately swapped here: the number uses the
				// button's back colour as its text colour, defaulting to white.
				LookColor color = Field.BackColor;

				return color?.ToSolidColorBrush() ?? Brushes.White;
			}
		}

		/// <summary>
		/// Indicates the brush used for displaying the menu number background. Black if the <see cref="IColorsFacet.ForeColor"/> has not been set.
		/// </summary>
		public Brush MenuNumberBackground
		{
			get
			{
				// The number badge uses the button's fore colour as its fill, the inverse of
				// MenuNumberForeground, defaulting to black.
				LookColor color = Field.ForeColor;

				return color?.ToSolidColorBrush() ?? Brushes.Black;
			}
		}

		/// <summary>
		/// Indicates the visibility of the arrow display, in case there is one.
		/// </summary>
		[Browsable(false)]
		public Visibility ArrowVisibility
		{
			// The arrow is hidden, not collapsed, so it keeps its layout space when menu numbers
			// or a picture take its place.
			get { return Field.UseMenuNumbers || !string.IsNullOrEmpty(Picture) ? Visibility.Hidden : Visibility.Visible; }
		}

		/// <summary>
		/// Indicates the visibility of the <see cref="MenuNumber"/>.
		/// </summary>
		public Visibility MenuNumberVisibility
		{
			// Menu numbers appear only when enabled and no picture is set; a picture always wins.
			get { return Field.UseMenuNumbers && string.IsNullOrEmpty(Picture) ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// Indicates the visibility of the picture.
		/// </summary>
		[Browsable(false)]
		public Visibility PictureVisibility
		{
			get { return !string.IsNullOrEmpty(Picture) ? Visibility.Visible : Visibility.Hidden; }
		}

		/// <summary>
		/// Width of the control.
		/// </summary>
		public override double Width
		{
			get
			{
				// NaN lets WPF size the button to its content when the field does not fix the
				// width.
				if (!Field.IsFixedWidth)
					return Double.NaN;
				
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}

		/// <summary>
		/// Indicates the actual size of this control, considering the <see cref="Width"/>.
		/// </summary>
		public override Size ActualSize
		{
			get { return new Size(ActualWidth, Height); }
		}

		/// <summary>
		/// Indicates the actual width of the control.
		/// </summary>
		public double ActualWidth
		{
			// Until the view reports a measured width, the declared Width is used; note Width may
			// be NaN.
			get { return m_ActualWidth ?? Width; }
			set
			{
				// Equality with a nullable avoids redundant notifications; NaN never compares
				// equal, so setting NaN always notifies.
				if (value == m_ActualWidth)
					return;

				m_ActualWidth = value;
				OnPropertyChanged("Width");
				OnPropertyChanged("ActualSize");
			}
		}
		#endregion

		#region Event handling methods
		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A new designed width invalidates the measured width so the next measurement is
			// reported again; this runs before the base handler so listeners see the reset value.
			if (e.PropertyName == "Width")
				m_ActualWidth = null;

			base.OnFieldPropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				// Menu number colours are derived from the opposite field colours, so they must be
				// re-raised here under their own names.
				case "BackColor":
					OnPropertyChanged("MenuNumberForeground");
					break;

				case "ForeColor":
					OnPropertyChanged("MenuNumberBackground");
					break;

				case "FontSize":
					OnPropertyChanged("MenuNumberFontSize");
					break;

				case "Picture":
					OnPropertyChanged("ArrowVisibility");
					OnPropertyChanged("MenuNumberVisibility");
					OnPropertyChanged("PictureVisibility");
					break;
			}
		}

		/// <summary>
		/// Scales the control such that it becomes appropriate in size for the window being displayed.
		/// </summary>
		public override void ScaleControl()
		{
			// Scaling changes the font and so the measured width; the cached width is reset before
			// the base rescales.
			m_ActualWidth = null;
			base.ScaleControl();
			OnPropertyChanged("FontSize");
		}

		/// <summary>
		/// Used for signaling the form this control resides in, that this control received the input focus.
		/// </summary>
		public void FireOnGotFocus()
		{
			// The form's active control is set before the field event, so handlers of GotFocus
			// already see this control as active.
			Form.ActiveControl = this;
			Field.GotFocus();
		}

		/// <summary>
		/// Indicates that this control has lost the input focus.
		/// </summary>
		public void FireOnLostFocus()
		{
			Field.LostFocus();
		}

		/// <summary>
		/// Indicates that the mouse has entered this control's boundaries.
		/// </summary>
		public void FireOnMouseEnter()
		{
			// Hover state is updated before the field event so handlers run with the hover
			// appearance already applied.
			IsMouseOver = true;
			Field.MouseEnter();
		}

		/// <summary>
		/// Indicates that the mouse has exited this control's boundaries.
		/// </summary>
		public void FireOnMouseExit()
		{
			IsMouseOver = false;
			Field.MouseExit();
		}
		#endregion
	}
}
