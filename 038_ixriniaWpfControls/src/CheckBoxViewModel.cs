/*
 * Adapts a check box field to WPF bindings. Most properties read the field directly, while colors,
 * fonts, caption and tool tip are converted to WPF types with fallbacks for missing values.
 * Commands built in the constructor forward change, click and focus events back to the field. The
 * OnPropertyChanged override chains notifications so that HasCaption, Value and
 * MaterialCheckBoxSize refresh when the property they depend on changes. ScaleControl re-announces
 * the sizes that depend on the form's scale.
 */
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using BorderStyle = ixrinia.Fields.BorderStyle;

namespace ixrinia.WpfControls
{
	public class CheckBoxViewModel : ControlViewModel<ICheckBoxField>
	{
		public CheckBoxViewModel(FormViewModel form, ICheckBoxField field) : base(form, field)
		{
			OnChange = new DelegateCommand((p) =>
			{
				Field.Change();
			});

			OnClick = new DelegateCommand((p) =>
			{
				Field.Click();
			});

			OnGotFocus = new DelegateCommand((p) =>
			{
				// The form's active control is set before the field's focus handler runs, so that
				// handler already sees this control as active.
				Form.ActiveControl = this;
				TriggerEvent(nameof(OnGotFocus), Field.OnGotFocus);
			});

			OnLostFocus = new DelegateCommand((p) =>
			{
				TriggerEvent(nameof(OnLostFocus), Field.OnLostFocus);
			});
		}

        #region Properties

        /// <summary>
        /// A transparent back style takes precedence over any back color; a missing color yields a
        /// null brush rather than a default.
        /// </summary>
        public Brush BackColor
		{
			get
			{
				if (Field.BackStyle == BackStyle.Transparent)
				{
					return Brushes.Transparent;
				}
				LookColor color = Field.BackColor;
				if (color == null)
				{
					return null;
				}
				return color.ToSolidColorBrush();
			}
		}

		public bool Blink
		{
			get { return Field.Blink; }
		}

		/// <summary>
		/// Unlike the back and fore colors, a missing border color falls back to black instead of
		/// null.
		/// </summary>
		public System.Windows.Media.Color BorderColor
		{
			get
			{
				LookColor color = Field.BorderColor;
				if (color == null)
				{
					return Colors.Black;
				}
				return color.ToMediaColor();
			}
		}

		public BorderStyle BorderStyle
		{
			get { return Field.BorderStyle; }
		}

		public double BorderWidth
		{
			get { return Field.BorderWidth; }
		}

		public string Caption
		{
			get { return ConvertMnemonicAndUnderscore(Field.Caption, Field.UseMnemonic); }
		}

		/// <summary>
		/// This tests the converted caption, so a caption that converts to an empty string counts
		/// as having no caption.
		/// </summary>
		public bool HasCaption
		{
			get { return !string.IsNullOrEmpty(Caption); }
		}

		public string Choices
		{
			get { return Field.Choices; }
		}

		public bool Enabled
		{
			get { return Field.Enabled; }
		}

		public FontWeight FontBold
		{
			get
			{
				if (!Field.FontBold)
				{
					return FontWeights.Normal;
				}
				return FontWeights.Bold;
			}
		}

		public FontStyle FontItalic
		{
			get
			{
				if (!Field.FontItalic)
				{
					return FontStyles.Normal;
				}
				return FontStyles.Italic;
			}
		}

		public FontFamily FontName
		{
			get { return GetFontFamily(); }
		}

		public double FontSize
		{
			get { return ScaleFontSize(GetFontSize()); }
		}

		public TextDecorationCollection FontUnderline
		{
			get
			{
				if (!Field.FontUnderline)
				{
					return null;
				}

				TextDecoration underlineDecoration = new TextDecoration()
				{
					Location = TextDecorationLocation.Underline,
					PenOffset = 1,
					PenOffsetUnit = TextDecorationUnit.FontRecommended
				};
				return new TextDecorationCollection() { underlineDecoration };
			}
		}

		public Brush ForeColor
		{
			get
			{
				LookColor color = Field.ForeColor;
				if(color == null)
				{
					return null;
				}
				return color.ToSolidColorBrush();
			}
		}

		/// <summary>
		/// The box is sized from the field's font size plus one point, converted to pixels and
		/// multiplied by the form's vertical scale; for example a 9-point font sizes the box as 10
		/// points in pixels times ScaleY.
		/// </summary>
		public double MaterialCheckBoxSize
		{
			get
			{
				double fontSize = ConvertFontPointsToPixels(Field.FontSize + 1);
				return fontSize * Form.ScaleY;
			}
		}

		public DelegateCommand OnChange
		{
			get;
		}

		public DelegateCommand OnClick
		{
			get;
		}

		public DelegateCommand OnGotFocus
		{
			get;
		}

		public DelegateCommand OnLostFocus
		{
			get;
		}

		public bool TabStop
		{
			get { return Field.TabStop; }
		}

		public bool TakeFocusOnClick
		{
			get { return Field.TakeFocusOnClick; }
		}

		public TextStyle TextStyle
		{
			get { return Field.TextStyle; }
		}

		/// <summary>
		/// Empty tool tip text becomes null so bindings receive no tool tip; ToolTipHelpText maps
		/// null back to an empty string for consumers that need text.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				if (!string.IsNullOrEmpty(Field.ToolTipText))
				{
					return Field.ToolTipText;
				}
				return null;
			}
		}

		public string ToolTipHelpText
		{
			get { return ToolTipText ?? string.Empty; }
		}

		public bool TriState
		{
			get { return Field.TriState; }
		}

		public bool UseSwitchButton
		{
			get { return Field.UseSwitchButton; }
		}

		/// <summary>
		/// The nullable value passes null through unchanged in both directions, so a third,
		/// unchecked-or-checked state can be represented.
		/// </summary>
		public bool? Value
		{
			get { return Field.IsChecked; }
			set { Field.IsChecked = value; }
		}
        #endregion Properties

        public override void ScaleControl()
		{
			base.ScaleControl();

			// FontSize is scaled by the form, so it must be re-announced after the base rescales;
			// the Material-only box size depends on it as well.
			OnPropertyChanged(nameof(FontSize));
			if (SkinHelper.IsMaterial)
			{
				OnPropertyChanged(nameof(MaterialCheckBoxSize));
			}
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// Each case re-raises the properties derived from the one that changed, so bindings on
			// derived values do not go stale.
			switch (propertyName)
			{
				case nameof(Caption):
					this.OnPropertyChanged(nameof(HasCaption));
					break;
				// Choices and TriState change how the stored value is presented, so Value is
				// re-announced for either.
				case nameof(Choices):
				case nameof(TriState):
					this.OnPropertyChanged(nameof(Value));
					break;
				case nameof(FontSize):
					if (SkinHelper.IsMaterial)
					{
						this.OnPropertyChanged(nameof(MaterialCheckBoxSize));
					}
					break;
			}
		}
	}
}
