/*
 * Turns a frame field into values a WPF view can bind to, converting its settings into brushes,
 * font weights and styles, text decorations and plain numbers. Every getter reads the field when
 * it is called and caches nothing, so a value always reflects the field as it is at read time.
 * OnFieldPropertyChanged runs the base handling first and then raises notifications for computed
 * properties whose names differ from the field property that drives them. The Material brushes are
 * re-notified only when SkinHelper.IsMaterial is true, and ScaleControl re-notifies FontSize after
 * the base scaling.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls {
    public class FrameViewModel : ControlViewModel<IFrameField> {
        public FrameViewModel(FormViewModel form, IFrameField field) : base(form, field) {

        }

        /// <summary>
        /// A Transparent back style takes precedence over any BackColor. Otherwise a null color
        /// gives a null brush rather than a default color.
        /// </summary>
        public Brush BackColor {
            get {
                if (Field.BackStyle == BackStyle.Transparent)
                    return System.Windows.Media.Brushes.Transparent;

                var color = Field.BackColor;
                if (color == null)
                    return null;
                return color.ToSolidColorBrush();
            }
        }

        public bool Blink {
            get {
                return Field.Blink;
            }
        }

        public Brush BorderColor {
            get {
                LookColor color = Field.BorderColor;
                if (color == null)
                    return null;
                return color.ToSolidColorBrush();
            }
        }

        public BorderStyle BorderStyle {
            get {
                return this.Field.BorderStyle;
            }
        }

        /// <summary>
        /// The width is only ever 0 or 1: None gives 0 and every other style gives 1. Because of
        /// this, OnFieldPropertyChanged raises BorderWidth whenever BorderStyle changes.
        /// </summary>
        public double BorderWidth {
            get {
                if (Field.BorderStyle == BorderStyle.None)
                    return 0;

                return 1;
            }
        }

        /// <summary>
        /// The text depends on both Caption and UseMnemonic, because both are passed to
        /// ConvertMnemonicAndUnderscore.
        /// </summary>
        public string Caption {
            get {
                return ConvertMnemonicAndUnderscore(Field.Caption, Field.UseMnemonic);
            }
        }

        public bool Enabled {
            get {
                return Field.Enabled;
            }
        }

        public FontWeight FontBold {
            get {
                if (Field.FontBold == false)
                    return FontWeights.Normal;

                return FontWeights.Bold;
            }
        }

        public FontStyle FontItalic {
            get {
                if (Field.FontItalic == false)
                    return FontStyles.Normal;

                return FontStyles.Italic;
            }
        }

        public FontFamily FontName {
            get {
                return GetFontFamily();
            }
        }

        /// <summary>
        /// The field size goes through ScaleFontSize, so the result changes with scaling even when
        /// the field does not. That is why ScaleControl raises this property.
        /// </summary>
        public double FontSize {
            get {
                return ScaleFontSize(this.GetFontSize());
            }
        }

        /// <summary>
        /// A null collection means no decoration at all. It is not an empty underline.
        /// </summary>
        public TextDecorationCollection FontUnderline {
            get {
                if (Field.FontUnderline == false)
                    return null;

                return TextDecorations.Underline;
            }
        }

        public Brush ForeColor {
            get {
                LookColor color = Field.ForeColor;
                if (color == null)
                    return null;
                return color.ToSolidColorBrush();
            }
        }

        /// <summary>
        /// This brush is built from the field ForeColor even when the value is not explicitly set.
        /// MaterialBrush differs here by passing null for an unset back color.
        /// </summary>
        public Brush MaterialOnBrush {
            get {
                return Material.CreateBrush(Field.ForeColor, Material.OnBackgroundColor, 0d);
            }
        }

        /// <summary>
        /// Returns null unless BackColor has an explicit value on the field, so a default BackColor
        /// never reaches Material.CreateBrush. The public BackColor property, by contrast, reads
        /// Field.BackColor unconditionally.
        /// </summary>
        private LookColor BackColorIfSet {
            get {
                if (Field.HasPropertyValue(FieldPropertyCodes.BackColor) == false)
                    return null;

                return Field.BackColor;
            }
        }
        public Brush MaterialBrush {
            get {
                return Material.CreateBrush(this.BackColorIfSet, System.Windows.Media.Colors.Transparent, 0d);
            }
        }

        public string Picture {
            get {
                return MakeImage(Field.Picture, "");
            }
        }

        public PictureAlignment PictureAlignment {
            get {
                return Field.PictureAlignment;
            }
        }

        public PictureColor PictureColor {
            get {
                return Field.PictureColor;
            }
        }

        /// <summary>
        /// The field holds a percentage. Dividing by the double 100d keeps the fraction, so 50
        /// becomes 0.5 and 100 becomes 1.0.
        /// </summary>
        public double PictureOpacity {
            get {
                return Field.PictureOpacity / 100d;
            }
        }

        public PictureQuality PictureQuality {
            get {
                return Field.PictureQuality;
            }
        }

        public PictureSize PictureSize {
            get {
                return Field.PictureSize;
            }
        }

        public PictureTile PictureTile {
            get {
                return Field.PictureTile;
            }
        }

        public FrameStyle Style {
            get {
                return Field.Style;
            }
        }

        public bool TabStop {
            get {
                return Field.TabStop;
            }
        }

        public TextStyle TextStyle {
            get {
                return Field.TextStyle;
            }
        }

        /// <summary>
        /// An empty tooltip string is turned into null, so the binding sees either real text or
        /// nothing.
        /// </summary>
        public string ToolTipText {
            get {
                if (!String.IsNullOrEmpty(Field.ToolTipText))
                    return Field.ToolTipText;

                return null;
            }
        }

        /// <summary>
        /// Handles only the cases where a bound property name differs from the field property that
        /// drives it. The base call comes first. The Material brush notifications are skipped
        /// outside the Material skin.
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args) {
            base.OnFieldPropertyChanged(sender, args);

            switch (args.PropertyName) {
                case "BorderStyle":
                    OnPropertyChanged("BorderWidth");
                    break;
                case "ForeColor":
                    if (SkinHelper.IsMaterial)
                        OnPropertyChanged("MaterialOnBrush");
                    break;
                case "BackColor":
                    if (SkinHelper.IsMaterial)
                        OnPropertyChanged("MaterialBrush");
                    break;
            }
        }

        /// <summary>
        /// Scaling changes the result of ScaleFontSize without any field change, so FontSize must
        /// be raised here explicitly.
        /// </summary>
        public override void ScaleControl() {
            base.ScaleControl();
            this.OnPropertyChanged("FontSize");
        }
    }
}
