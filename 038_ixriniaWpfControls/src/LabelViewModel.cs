/*
 * Adapts an ILabelField to WPF bindings. Each getter turns a field value into a WPF type, such as
 * alignment, brushes, font settings, padding or wrapping. Each command passes a UI action on to
 * the field or to TriggerEvent with the field's handler. Field changes arrive through
 * OnFieldPropertyChanged, which clears the stored width and re-announces the derived Padding and
 * VerticalAlignment; ScaleControl does the same for the scaled values. Width is NaN unless the
 * field has a fixed width, so the view sizes the label to its content. A measured width can be
 * written back through ActualWidth, which then feeds ActualSize until the next Width change or
 * rescale.
 */
using System;
using ixrinia.Utilities.UI;
using System.ComponentModel;
using ixrinia.Fields;
using System.Windows;
using System.Windows.Media;
using ixrinia.Objects;
using Font = System.Windows.Media.FontFamily;
using ixrinia.Utilities;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class LabelViewModel : ControlViewModel<ILabelField>
    {
        /// <summary>
        ///  Used to store the right size during scaling
        /// </summary>
        private double? m_ActualWidth;

        /// <summary>
        /// Every command ignores its parameter. All but OnClick call TriggerEvent with an event
        /// name and the field's handler for that event; OnClick calls Field.Click() instead.
        /// </summary>
        public LabelViewModel(FormViewModel form, ILabelField field) : base(form, field)
        {
            OnChange = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnChange", Field.OnChange);
                    }
                );
            OnClick = new DelegateCommand(
                    (p) =>
                    {
                        Field.Click();
                    }
                );
            OnDblClick = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnDblClick", Field.OnDblClick);
                    }
                );
            OnGotFocus = new DelegateCommand(
                    (p) =>
                    {
                        // The label is made the form's active control before the handler runs, so
                        // the handler already sees it as active.
                        Form.ActiveControl = this;
                        TriggerEvent("OnGotFocus", Field.OnGotFocus);
                    }
                );
            OnLostFocus = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnLostFocus", Field.OnLostFocus);
                    }
                );
            OnMouseEnter = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnMouseEnter", Field.OnMouseEnter);
                    }
                );
            OnMouseExit = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnMouseExit", Field.OnMouseExit);
                    }
                );
        }

        #region Public Properties

        public TextAlignment Alignment
        {
            get
            {
                // TopExtremeRight counts as right here, yet VerticalAlignment maps it to Center
                // because it is not one of the top cases there. Values not listed, such as TopLeft
                // or BottomLeft, give Left.
                switch (Field.Alignment)
                {
                    case Fields.Alignment.TopRight:
                    case Fields.Alignment.CenterRight:
                    case Fields.Alignment.BottomRight:
                    case Fields.Alignment.TopExtremeRight:
                        return TextAlignment.Right;
                    case Fields.Alignment.TopCenter:
                    case Fields.Alignment.CenterCenter:
                    case Fields.Alignment.BottomCenter:
                        return TextAlignment.Center;
                    default:
                        return TextAlignment.Left;
                }
            }
        }

        public Brush BackColor
        {
            get
            {
                // A transparent back style wins over any BackColor. Otherwise a missing color
                // gives a null brush rather than a default one.
                if (Field.BackStyle == BackStyle.Transparent)
                    return Brushes.Transparent;

                LookColor color = Field.BackColor;
                return (color == null) ? null : color.ToSolidColorBrush();
            }
        }

        public bool Blink
        {
            get
            {
                return Field.Blink;
            }
        }

        public System.Windows.Media.Color BorderColor
        {
            get
            {
                LookColor color = Field.BorderColor;
                // Unlike the brushes, a missing border color falls back to black, because the
                // return type is the Color struct and cannot be null.
                return (color == null) ? Colors.Black : color.ToMediaColor();
            }
        }

        public BorderStyle BorderStyle
        {
            get
            {
                return Field.BorderStyle;
            }
        }

        public double BorderWidth
        {
            get
            {
                return Field.BorderWidth;
            }
        }

        public string Caption
        {
            get
            {
                // An explicitly set Caption is used with each '¶' turned into a line break;
                // without one the label shows HostText unchanged. Either text then goes through
                // ConvertMnemonic with the field's UseMnemonic flag.
                string caption = (Field.HasPropertyValue("Caption")) ? Field.Caption.Replace('¶', '\n') : Field.HostText;
                return ConvertMnemonic(caption, Field.UseMnemonic);
            }
        }

        public bool Enabled
        {
            get
            {
                return Field.Enabled;
            }
        }

        public FontWeight FontBold
        {
            get
            {
                return (Field.FontBold) ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        public FontStyle FontItalic
        {
            get
            {
                return (Field.FontItalic) ? FontStyles.Italic : FontStyles.Normal;
            }
        }

        public Font FontName
        {
            get
            {
                return GetFontFamily();
            }
        }

        public double FontSize
        {
            get
            {
                return ScaleFontSize(GetFontSize());
            }
        }

        public TextDecorationCollection FontUnderline
        {
            get
            {
                // A null collection means no decoration.
                return Field.FontUnderline ? TextDecorations.Underline : null;
            }
        }

        public Brush ForeColor
        {
            get
            {
                LookColor color = Field.ForeColor;
                return (color == null) ? null : color.ToSolidColorBrush();
            }
        }

        public Brush HoverColor
        {
            get
            {
                LookColor color = Field.HoverColor;
                return (color == null) ? null : color.ToSolidColorBrush();
            }
        }

        public bool IsHyperlink
        {
            get
            {
                // True as soon as one of these holds: Hyperlink is non-empty, OnClick is
                // non-empty, or BuddyKey is not 0.
                return !String.IsNullOrEmpty(Field.Hyperlink) || !String.IsNullOrEmpty(Field.OnClick) || (Field.BuddyKey != 0);
            }
        }

        public DelegateCommand OnChange { get; }

        public DelegateCommand OnClick { get; }

        public DelegateCommand OnDblClick { get; }

        public DelegateCommand OnGotFocus { get; }

        public DelegateCommand OnLostFocus { get; }

        public DelegateCommand OnMouseEnter { get; }

        public DelegateCommand OnMouseExit { get; }

        public Thickness Padding
        {
            get
            {
                // Starts from zero on each axis and, when the axis is aligned to an edge, sets
                // that edge to 1 and the opposite edge to -1; centered axes stay 0. Example with
                // ScaleX 2, ScaleY 1.5 and TopLeft: top 1, bottom -1, left 1 and right -1 give
                // Thickness(2, 1.5, -2, -1.5).
                double left = 0;
                double right = 0;
                double top = 0;
                double bottom = 0;

                // check vertical alignment
                if (VerticalAlignment == VerticalAlignment.Top)
                {
                    top = 1;
                    bottom = -1;
                }
                else if (VerticalAlignment == VerticalAlignment.Bottom)
                {
                    top = -1;
                    bottom = 1;
                }

                // check horizontal alignment
                if (Alignment == TextAlignment.Left)
                {
                    left = 1;
                    right = -1;
                }
                else if (Alignment == TextAlignment.Right)
                {
                    left = -1;
                    right = 1;
                }

                // check for right align in classic layout positioned on RAlignPos
                if (Field.Alignment == Fields.Alignment.CenterRight)
                {
                    // For CenterRight with a classic layout that has AlignPos, the right edge
                    // grows by however much Width exceeds the scaled AlignPos, and the result is
                    // not multiplied by ScaleX again. Example: Width 200, AlignPos 100, ScaleX 1.5
                    // give right = 1 + max(0, 200 - 150) = 51, left -1.5, top and bottom 0.
                    if (Field.Layout is Fields.Interfaces.IClassicFieldLayout layout && layout.AlignPos.HasValue)
                    {
                        // I don't know why, but these labels are miss-positioned compared to VFP, so we have to adjust the width.
                        // This could be right for classic layout only. (but see the TextAlignment.Right above)
                        right += Math.Max(0, Width - layout.AlignPos.Value * Form.ScaleX);
                    }
                    else
                    {
                        // All other cases scale the right edge here, because the final Thickness
                        // uses right as it is.
                        right *= Form.ScaleX;
                    }
                }
                else
                        right *= Form.ScaleX;


                // right is already in scaled units at this point; left, top and bottom are scaled
                // here.
                return new Thickness(left * Form.ScaleX, top * Form.ScaleY, right, bottom * Form.ScaleY);
            }
        }

        public bool TabStop 
        {
            get
            {
                return Field.TabStop;
            }
        }

        public bool TakeFocusOnClick
        {
            get
            {
                return Field.TakeFocusOnClick;
            }
        }

        public TextStyle TextStyle
        {
            get
            {
                return Field.TextStyle;
            }
        }

        public string ToolTipText
        {
            get
            {
                // Empty text becomes null, so the binding gets no tooltip instead of an empty one.
                if (string.IsNullOrEmpty(Field.ToolTipText))
                    return null;

                return Field.ToolTipText;
            }
        }

        public bool UseHoverColor
        {
            get
            {
                return Field.UseHoverColor;
            }
        }

        public bool UseMnemonic
        {
            get
            {
                return Field.UseMnemonic;
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                // Only the three Top and three Bottom values listed give Top or Bottom. Every
                // other value, TopExtremeRight included, gives Center.
                switch (Field.Alignment)
                {
                    case Fields.Alignment.TopLeft:
                    case Fields.Alignment.TopCenter:
                    case Fields.Alignment.TopRight:
                        return VerticalAlignment.Top;
                    case Fields.Alignment.BottomLeft:
                    case Fields.Alignment.BottomCenter:
                    case Fields.Alignment.BottomRight:
                        return VerticalAlignment.Bottom;
                    default:
                        return VerticalAlignment.Center;
                }
            }
        }

        public override double Width
        {
            get
            {
                // NaN lets WPF size the element to its content; only a fixed-width field passes
                // the base width through. The setter always writes to the base, whatever
                // IsFixedWidth says.
                return (!Field.IsFixedWidth) ? Double.NaN : base.Width;
            }
            set
            {
                base.Width = value;
            }
        }

        public override Size ActualSize
        {
            // ActualWidth supplies the stored measured width when there is one and Width
            // otherwise, which may be NaN.
            get
            {
                // We do not check the Height as this is fixed during scaling. We need to know the widht though, especially if the
                // user clicks again or if the control is anchored right or center
                return new Size(ActualWidth, Height);
            }
        }

        public double ActualWidth
        {
            // Falls back to Width until a measured width is stored. After a reset, this
            // returns Width again.
            get { return (m_ActualWidth == null) ? Width : (double)m_ActualWidth; }
            set
            {
                // Writing the width that is already stored raises nothing. The first write after a
                // reset always counts as a change, because the stored value is null.
                if (value != m_ActualWidth)
                {
                    m_ActualWidth = value;
                    // Announces Width and ActualSize so bindings on them re-read; no change is
                    // raised for ActualWidth itself.
                    OnPropertyChanged("Width");
                    OnPropertyChanged("ActualSize");
                }
            }
        }

        public TextWrapping WordWrap
        {
            get
            {
                return Field.WordWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }
        }
        #endregion

        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Width") // We need to reset the ActualWidth in this case.
            {
                m_ActualWidth = null;
            }
                

            // Runs after the reset, so any ActualWidth read triggered from here returns Width.
            base.OnFieldPropertyChanged(sender, args);

            if (args.PropertyName == "Alignment") // VerticalAlignment is not a property and is not sent with PropertyChange
            {
                this.OnPropertyChanged("VerticalAlignment");
                // Padding is raised as well, because it is computed from both alignments and from
                // Field.Alignment directly.
                this.OnPropertyChanged("Padding");
            }
        }

        /// <summary>
        /// Clears the stored measurement before the base scaling. It then re-announces FontSize,
        /// which goes through ScaleFontSize, and Padding, which is built from the form's ScaleX and
        /// ScaleY.
        /// </summary>
        public override void ScaleControl()
        {
            m_ActualWidth = null;
            base.ScaleControl();
            OnPropertyChanged("FontSize");
            OnPropertyChanged("Padding");
        }

    }
}
