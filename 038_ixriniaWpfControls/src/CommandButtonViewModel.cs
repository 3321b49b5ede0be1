/*
 * Adapts a command button field for WPF binding by turning its colours, fonts, alignment and
 * picture settings into brushes, alignments, margins and grid positions, and by forwarding UI
 * events to the field. The button's content sits in a two-by-two grid. The picture alignment
 * chooses the image's cell and span, and which rows and columns are sized Auto, while
 * CalculateTextAlignment stores the caption's cell and spans in four settable properties. Most
 * values are recomputed from the field on every read, so OnFieldPropertyChanged and ScaleControl
 * only raise change notifications for properties that depend on a changed field value or on the
 * scale. The stored text grid values are the exception and must be recalculated before their
 * notifications are raised.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Windows;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    public class CommandButtonViewModel : ControlViewModel<ICommandButtonField>
    {
        public CommandButtonViewModel(FormViewModel form, ICommandButtonField field)
            : base(form, field)
        {
            // Every command ignores its parameter. Click goes straight to the field, and the focus
            // and mouse commands pass an event name and the field's matching handler to
            // TriggerEvent.
            OnClick = new DelegateCommand((p) => { Field.Click(); });
            // Got-focus records this button as the form's active control before the event is
            // raised, so the form already points at it when the handler runs.
            OnGotFocus = new DelegateCommand((p) => { Form.ActiveControl = this; TriggerEvent("OnGotFocus", Field.OnGotFocus); });
            OnLostFocus = new DelegateCommand((p) => { TriggerEvent("OnLostFocus", Field.OnLostFocus); });
            OnMouseEnter = new DelegateCommand((p) => { TriggerEvent("OnMouseEnter", Field.OnMouseEnter); });
            OnMouseExit = new DelegateCommand((p) => { TriggerEvent("OnMouseExit", Field.OnMouseExit); });
            // The text grid values are stored rather than computed on read, so they must be set
            // here before any binding reads them.
            CalculateTextAlignment();
        }
        public System.Windows.TextAlignment Alignment
        {
            get
            {
                // Only right and centre values are named, so every left value, and any value not
                // listed, falls to Left.
                switch (Field.Alignment)
                {
                    case Fields.Alignment.Right:
                    case Fields.Alignment.RightBottom:
                    case Fields.Alignment.RightMiddle:
                    case Fields.Alignment.RightTop:
                        return System.Windows.TextAlignment.Right;
                    case Fields.Alignment.CenterBottom:
                    case Fields.Alignment.CenterMiddle:
                    case Fields.Alignment.CenterTop:
                        return System.Windows.TextAlignment.Center;
                }
                return System.Windows.TextAlignment.Left;
            }
        }
        public HorizontalAlignment LayoutGridHorizontalAlignment
        {
            get
            {
                // A scaled picture fills the whole grid, so the grid stretches. Without a caption
                // the grid follows the picture alignment instead of the text alignment.
                if (HasPicture && IsPictureScaled) return HorizontalAlignment.Stretch;
                if (!HasCaption) return ImageHorizontalAlignment;
                // Any value not listed here falls to Center.
                // TextHorizontalAlignment maps the values the same way.
                switch (Field.Alignment)
                {
                    case Fields.Alignment.Left:
                    case Fields.Alignment.LeftBottom:
                    case Fields.Alignment.LeftTop:
                        return System.Windows.HorizontalAlignment.Left;
                    case Fields.Alignment.Right:
                    case Fields.Alignment.RightBottom:
                    case Fields.Alignment.RightMiddle:
                    case Fields.Alignment.RightTop:
                        return System.Windows.HorizontalAlignment.Right;
                    default:
                        return System.Windows.HorizontalAlignment.Center;
                }
            }
        }
        public VerticalAlignment LayoutGridVerticalAlignment
        {
            get
            {
                // Same precedence as the horizontal case: a scaled picture stretches, and a
                // missing caption defers to the picture's vertical alignment.
                if (HasPicture && IsPictureScaled) return VerticalAlignment.Stretch;
                if (!HasCaption) return ImageVerticalAlignment;
                switch (Field.Alignment)
                {
                    case Fields.Alignment.LeftTop:
                    case Fields.Alignment.CenterTop:
                    case Fields.Alignment.RightTop:
                        return VerticalAlignment.Top;
                    case Fields.Alignment.LeftBottom:
                    case Fields.Alignment.CenterBottom:
                    case Fields.Alignment.RightBottom:
                        return VerticalAlignment.Bottom;
                }
                return VerticalAlignment.Center;
            }
        }

        public Thickness LayoutGridMargin
        {
            get
            {
                // With the Material skin each side starts at 1, and the side the text is aligned
                // to is then replaced, not added to, by half the gap. Example: font size 12 gives
                // GapSize 6, so top-left text gets left and top 3, and right and bottom 1 under
                // Material or 0 otherwise.
                double left = SkinHelper.IsMaterial ? 1.0 : 0;
                double right = SkinHelper.IsMaterial ? 1.0 : 0;
                double top = SkinHelper.IsMaterial ? 1.0 : 0;
                double bottom = SkinHelper.IsMaterial ? 1.0 : 0;
                switch (TextHorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        left = GapSize / 2;
                        break;
                    case HorizontalAlignment.Right:
                        right = GapSize / 2;
                        break;
                }
                switch (TextVerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        top = GapSize / 2;
                        break;
                    case VerticalAlignment.Bottom:
                        bottom = GapSize / 2;
                        break;
                }
                return new Thickness(left, top, right, bottom);
            }
        }
        public GridLength[] LayoutGridRowHeights
        {
            get
            {
                // The row holding the picture is sized Auto and the other takes the rest. A
                // centred or scaled picture (Center or Stretch) gets two equal star rows.
                switch (ImageVerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        return new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) };
                    case VerticalAlignment.Bottom:
                        return new GridLength[] { new GridLength(1, GridUnitType.Star), GridLength.Auto };
                    default:
                        return new GridLength[] { new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star) };
                }
            }
        }
        public GridLength[] LayoutGridColumnWidths
        {
            get
            {
                // Columns follow the same rule as rows: the picture's column is Auto, and a
                // centred or scaled picture gets two equal star columns.
                switch (ImageHorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        return new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) };
                    case HorizontalAlignment.Right:
                        return new GridLength[] { new GridLength(1, GridUnitType.Star), GridLength.Auto };
                    default:
                        return new GridLength[] { new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star) };
                }
            }
        }

        public HorizontalAlignment TextHorizontalAlignment
        {
            get
            {
                switch (Field.Alignment)
                {
                    case Fields.Alignment.Left:
                    case Fields.Alignment.LeftBottom:
                    case Fields.Alignment.LeftTop:
                        return System.Windows.HorizontalAlignment.Left;
                    case Fields.Alignment.Right:
                    case Fields.Alignment.RightBottom:
                    case Fields.Alignment.RightMiddle:
                    case Fields.Alignment.RightTop:
                        return System.Windows.HorizontalAlignment.Right;
                    default:
                        return System.Windows.HorizontalAlignment.Center;
                }
            }
        }
        public VerticalAlignment TextVerticalAlignment
        {
            get
            {
                switch (Field.Alignment)
                {
                    case Fields.Alignment.LeftTop:
                    case Fields.Alignment.CenterTop:
                    case Fields.Alignment.RightTop:
                        return VerticalAlignment.Top;
                    case Fields.Alignment.LeftBottom:
                    case Fields.Alignment.CenterBottom:
                    case Fields.Alignment.RightBottom:
                        return VerticalAlignment.Bottom;
                }
                return VerticalAlignment.Center;
            }
        }

        /// <summary>
        /// Set only by CalculateTextAlignment. These are plain properties, so they raise no change
        /// notification on their own.
        /// </summary>
        public int TextGridRow { get; set; }
        public int TextGridColumn { get; set; }
        public int TextGridRowSpan { get; set; }
        public int TextGridColumnSpan { get; set; }

        public Brush BackColor
        {
            get
            {
                // When the themed chrome is visible the background is transparent, so the themed
                // look cannot be painted over. A null BackColor yields a null brush.
                if (ThemeVisibility == Visibility.Visible)
                    return new SolidColorBrush(Colors.Transparent);
                var color = Field.BackColor;
                return color?.ToSolidColorBrush();
            }
        }
        public bool Blink
        {
            get { return Field.Blink; }
        }
        public Color BorderColor
        {
            get
            {
                var borderColor = Field.BorderColor;
                // A null field colour falls back to black rather than to a null value.
                return borderColor == null ? Colors.Black : borderColor.ToMediaColor();
            }
        }
        public BorderStyle BorderStyle
        {
            get { return Field.BorderStyle; }
        }
        public double BorderWidth
        {
            // No border width is applied while the themed chrome is collapsed.
            get { return ThemeVisibility == Visibility.Collapsed ? 0 : Field.BorderWidth; }
        }
        public string Caption
        {
            get { return ConvertMnemonicAndUnderscore(Field.Caption, Field.UseMnemonic); }
        }
        public bool HasCaption
        {
            // Tests the converted caption, so the result depends on what
            // ConvertMnemonicAndUnderscore returns, not on the raw field caption.
            get { return !string.IsNullOrEmpty(Caption); }
        }

        public string DisabledPicture
        {
            // Each alternate picture passes the main Picture as the second MakeImage argument.
            get { return MakeImage(Field.DisabledPicture, Picture); }
        }
        public string DownPicture
        {
            get { return MakeImage(Field.DownPicture, Picture); }
        }
        public double GapSize
        {
            // Half the scaled font size, so the gap between picture and text grows with scaling;
            // for example, FontSize 16 gives 8.
            get { return FontSize / 2; }
        }
        public bool Enabled
        {
            get { return Field.Enabled; }
        }
        public FontWeight FontBold
        {
            get { return Field.FontBold ? FontWeights.Bold : FontWeights.Normal; }
        }
        public FontStyle FontItalic
        {
            get { return Field.FontItalic ? FontStyles.Italic : FontStyles.Normal; }
        }
        public System.Windows.Media.FontFamily FontName
        {
            get { return GetFontFamily(); }
        }
        public double FontSize
        {
            // Passed through ScaleFontSize, so the value changes with the form scale; ScaleControl
            // raises its notification.
            get { return ScaleFontSize(GetFontSize()); }
        }
        public TextDecorationCollection FontUnderline
        {
            get { return Field.FontUnderline ? TextDecorations.Underline : null; }
        }
        public Brush ForeColor
        {
            get
            {
                var color = Field.ForeColor;
                return color == null ? null : color.ToSolidColorBrush();
            }
        }
        public Brush HoverColor
        {
            get
            {
                var color = Field.HoverColor;
                return color == null ? null : color.ToSolidColorBrush();
            }
        }
        public string HoverPicture
        {
            get { return MakeImage(Field.HoverPicture, Picture); }
        }
        public bool IsPromptButton
        {
            get { return Field.IsPrompt; }
        }

        private LookColor OnlyIfSetForeColor
        {
            // Returns the field colour only when it was set explicitly, and null otherwise, so
            // Material.CreateBrush receives null alongside the palette colour.
            get { return Field.HasPropertyValue(FieldPropertyCodes.ForeColor) ? Field.ForeColor : null; }
        }
        private LookColor OnlyIfSetBackColor
        {
            get { return Field.HasPropertyValue(FieldPropertyCodes.BackColor) ? Field.BackColor : null; }
        }

        public Brush MaterialOnBrush
        {
            get { return Material.CreateBrush(OnlyIfSetForeColor, MaterialOnColor); }
        }
        public Brush MaterialBrush
        {
            get { return Material.CreateBrush(OnlyIfSetBackColor, MaterialColor); }
        }
        public Brush MaterialHoverBrush
        {
            // The hover, focused and pressed brushes differ only by the third argument: 0.1, 0.2
            // and 0.3 respectively.
            get { return Material.CreateBrush(OnlyIfSetBackColor, MaterialColor, 0.1); }
        }
        public Brush MaterialFocusedBrush
        {
            get { return Material.CreateBrush(OnlyIfSetBackColor, MaterialColor, 0.2); }
        }
        public Brush MaterialPressedBrush
        {
            get { return Material.CreateBrush(OnlyIfSetBackColor, MaterialColor, 0.3); }
        }
        private Color MaterialColor
        {
            // UseSecondaryColor switches both the fill and its on colour to the secondary palette
            // together.
            get { return Field.UseSecondaryColor ? Material.SecondaryColor : Material.PrimaryColor; }
        }
        private Color MaterialOnColor
        {
            get { return Field.UseSecondaryColor ? Material.OnSecondaryColor : Material.OnPrimaryColor; }
        }

        public DelegateCommand OnClick { get; }
        public DelegateCommand OnGotFocus { get; }
        public DelegateCommand OnLostFocus { get; }
        public DelegateCommand OnMouseEnter { get; }
        public DelegateCommand OnMouseExit { get; }

        public string Picture
        {
            get { return MakeImage(Field.Picture, ""); }
        }
        public bool HasPicture
        {
            // True if any of the four picture states yields a non-empty image, so a button with
            // only a hover picture still counts as having a picture.
            get { return !string.IsNullOrEmpty(Picture) || !string.IsNullOrEmpty(DownPicture) || !string.IsNullOrEmpty(HoverPicture) || !string.IsNullOrEmpty(DisabledPicture); }
        }
        public PictureAlignment PictureAlignment
        {
            get { return (PictureAlignment)Field.PictureAlignment; }
        }
        bool IsPictureScaled
        {
            // Scaled, Stretched and Centered all count as scaled. Such a picture spans the whole
            // grid, stretches, and gets no margin and no ScaleTransform.
            get { return this.PictureSize == PictureSize.Scaled || this.PictureSize == PictureSize.Stretched || this.PictureSize == PictureSize.Centered; }
        }

        public int ImageGridRow
        {
            get
            {
                // Bottom puts the image in row 1. Top, Center and scaled all use row 0, and
                // ImageGridRowSpan widens Center and scaled pictures to both rows.
                if (IsPictureScaled) return 0;
                switch (ImageVerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        return 0;
                    case VerticalAlignment.Bottom:
                        return 1;
                    default:
                        return 0;
                }
            }
        }
        public int ImageGridRowSpan
        {
            get
            {
                if (IsPictureScaled) return 2;
                if (ImageVerticalAlignment == VerticalAlignment.Center) return 2;
                return 1;
            }
        }
        public int ImageGridColumn
        {
            get
            {
                // Mirrors ImageGridRow: Right uses column 1, and every other case uses column 0,
                // with ImageGridColumnSpan widening Center and scaled pictures to both columns.
                if (IsPictureScaled) return 0;
                switch (ImageHorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        return 0;
                    case HorizontalAlignment.Right:
                        return 1;
                    default:
                        return 0;
                }
            }
        }
        public int ImageGridColumnSpan
        {
            get
            {
                if (IsPictureScaled) return 2;
                if (ImageHorizontalAlignment == HorizontalAlignment.Center) return 2;
                return 1;
            }
        }
        public HorizontalAlignment ImageHorizontalAlignment
        {
            get
            {
                if (this.IsPictureScaled) return System.Windows.HorizontalAlignment.Stretch;
                // TopCenter, BottomCenter and any value not listed map to Center.
                switch (Field.PictureAlignment)
                {
                    case ButtonPictureAlignment.BottomLeft:
                    case ButtonPictureAlignment.MiddleLeft:
                    case ButtonPictureAlignment.TopLeft:
                        return System.Windows.HorizontalAlignment.Left;
                    case ButtonPictureAlignment.BottomRight:
                    case ButtonPictureAlignment.MiddleRight:
                    case ButtonPictureAlignment.TopRight:
                        return System.Windows.HorizontalAlignment.Right;
                    default:
                        return System.Windows.HorizontalAlignment.Center;
                }
            }
        }
        public VerticalAlignment ImageVerticalAlignment
        {
            get
            {
                if (this.IsPictureScaled) return VerticalAlignment.Stretch;
                // The middle values and any value not listed map to Center.
                switch (Field.PictureAlignment)
                {
                    case ButtonPictureAlignment.BottomCenter:
                    case ButtonPictureAlignment.BottomLeft:
                    case ButtonPictureAlignment.BottomRight:
                        return VerticalAlignment.Bottom;
                    case ButtonPictureAlignment.TopCenter:
                    case ButtonPictureAlignment.TopLeft:
                    case ButtonPictureAlignment.TopRight:
                        return VerticalAlignment.Top;
                    default:
                        return VerticalAlignment.Center;
                }
            }
        }
        public Thickness ImageMargin
        {
            get
            {
                double left = 0;
                double top = 0;
                double right = 0;
                double bottom = 0;
                // The gap goes only on the side facing the caption. A left picture with a caption
                // gets a right margin of GapSize, and a top picture gets a bottom margin. No
                // caption, or a scaled picture, gives zero on every side.
                if (!IsPictureScaled)
                {
                    switch (this.ImageHorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            if (HasCaption) right = GapSize;
                            break;
                        case HorizontalAlignment.Right:
                            if (HasCaption) left = GapSize;
                            break;
                    }
                    switch (this.ImageVerticalAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            if (HasCaption) top = GapSize;
                            break;
                        case VerticalAlignment.Top:
                            if (HasCaption) bottom = GapSize;
                            break;
                    }
                }
                return new Thickness(left, top, right, bottom);
            }
        }
        public ScaleTransform ImageScaleTransform
        {
            get
            {
                // Unscaled pictures follow the form's scale factors. Scaled pictures already fill
                // the grid, so they get a null transform.
                return !IsPictureScaled ? new ScaleTransform(Form.ScaleX, Form.ScaleY) : null;
            }
        }
        public PictureColor PictureColor
        {
            get { return Field.PictureColor; }
        }
        public PictureQuality PictureQuality
        {
            get { return Field.PictureQuality; }
        }
        public double PictureOpacity
        {
            // The field holds a percentage, so 75 becomes 0.75.
            get { return Field.PictureOpacity / 100.0; }
        }
        public PictureSize PictureSize
        {
            get { return Field.PictureSize; }
        }
        public PictureTile PictureTile
        {
            get { return Field.PictureTile; }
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
        public Visibility ThemeVisibility
        {
            get
            {
                // The themed chrome is hidden when a back colour was set explicitly or the border
                // style is NotSet or None. BackColor, BorderWidth and ThemePadding all depend on
                // this result.
                return Field.HasPropertyValue(FieldPropertyCodes.BackColor) ||
                    this.BorderStyle == Fields.BorderStyle.NotSet ||
                    this.BorderStyle == Fields.BorderStyle.None ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public Thickness ThemePadding
        {
            get
            {
                return ThemeVisibility == Visibility.Visible ? new Thickness(1) : new Thickness(2);
            }
        }
        public string ToolTipText
        {
            // An empty tooltip becomes null.
            get { return !string.IsNullOrEmpty(Field.ToolTipText) ? Field.ToolTipText : null; }
        }
        public bool UseHoverColor
        {
            get { return Field.UseHoverColor; }
        }
        public TextWrapping WordWrap
        {
            get { return Field.WordWrap ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }

        protected override void OnFieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each case maps a field property name to the view-model properties computed from it,
            // because those getters read the field directly and raise nothing on their own.
            base.OnFieldPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "BackStyle":
                    OnPropertyChanged("BackColor");
                    break;
                case "BackColor":
                // Both change ThemeVisibility, which in turn affects ThemePadding, the Material
                // fill, and whether BackColor is transparent.
                case "BorderStyle":
                    OnPropertyChanged("ThemeVisibility");
                    OnPropertyChanged("ThemePadding");
                    OnPropertyChanged("MaterialBrush");
                    OnPropertyChanged("BackColor");
                    break;
                case "ForeColor":
                    OnPropertyChanged("MaterialOnBrush");
                    break;
                case "Alignment":
                case "PictureSize":
                case "Picture":
                case "PictureAlignment":
                case "FontSize":
                    // FontSize is grouped here because GapSize and the margins derive from it. The
                    // stored text grid values are recalculated first, so bindings see the new cell
                    // when notified.
                    CalculateTextAlignment();
                    OnPropertyChanged("LayoutGridHorizontalAlignment");
                    OnPropertyChanged("LayoutGridVerticalAlignment");
                    OnPropertyChanged("LayoutGridMargin");
                    OnPropertyChanged("LayoutGridRowHeights");
                    OnPropertyChanged("LayoutGridColumnWidths");
                    OnPropertyChanged("TextHorizontalAlignment");
                    OnPropertyChanged("TextVerticalAlignment");
                    OnPropertyChanged("ImageHorizontalAlignment");
                    OnPropertyChanged("ImageVerticalAlignment");
                    OnPropertyChanged("ImageGridRow");
                    OnPropertyChanged("ImageGridRowSpan");
                    OnPropertyChanged("ImageGridColumn");
                    OnPropertyChanged("ImageGridColumnSpan");
                    OnPropertyChanged("ImageMargin");
                    OnPropertyChanged("ImageScaleTransform");
                    OnPropertyChanged("TextGridRow");
                    OnPropertyChanged("TextGridRowSpan");
                    OnPropertyChanged("TextGridColumn");
                    OnPropertyChanged("TextGridColumnSpan");
                    break;
                case "UseSecondaryColor":
                    OnPropertyChanged("MaterialOnBrush");
                    OnPropertyChanged("MaterialBrush");
                    break;
            }
        }
        public override void ScaleControl()
        {
            // After rescaling, the font size, and the margins and transform built from it or from
            // the form scale, are announced again.
            base.ScaleControl();
            OnPropertyChanged("FontSize");
            OnPropertyChanged("LayoutGridMargin");
            OnPropertyChanged("ImageMargin");
            OnPropertyChanged("ImageScaleTransform");
        }
        void CalculateTextAlignment()
        {
            // The if governs only the switch. With no picture, a scaled picture, or a centre
            // alignment not named below, control falls through to the full-grid placement at the
            // end.
            if (HasPicture && !IsPictureScaled)
                switch (Field.PictureAlignment)
                {
                    // Picture in the top row: text takes row 1 across both columns. The bottom
                    // case mirrors this into row 0.
                    case ButtonPictureAlignment.TopLeft:
                    case ButtonPictureAlignment.TopCenter:
                    case ButtonPictureAlignment.TopRight:
                        TextGridRow = 1;
                        TextGridColumn = 0;
                        TextGridRowSpan = 1;
                        TextGridColumnSpan = 2;
                        return;
                    case ButtonPictureAlignment.BottomLeft:
                    case ButtonPictureAlignment.BottomCenter:
                    case ButtonPictureAlignment.BottomRight:
                        TextGridRow = 0;
                        TextGridColumn = 0;
                        TextGridRowSpan = 1;
                        TextGridColumnSpan = 2;
                        return;
                    // Picture at middle left: text takes column 1 across both rows. MiddleRight
                    // mirrors this into column 0.
                    case ButtonPictureAlignment.MiddleLeft:
                        TextGridRow = 0;
                        TextGridColumn = 1;
                        TextGridRowSpan = 2;
                        TextGridColumnSpan = 1;
                        return;
                    case ButtonPictureAlignment.MiddleRight:
                        TextGridRow = 0;
                        TextGridColumn = 0;
                        TextGridRowSpan = 2;
                        TextGridColumnSpan = 1;
                        return;
                }
            // Default: the text spans the whole two-by-two grid, sharing its cells with any
            // centred or scaled picture.
            TextGridRow = 0;
            TextGridColumn = 0;
            TextGridRowSpan = 2;
            TextGridColumnSpan = 2;
        }
    }
}
