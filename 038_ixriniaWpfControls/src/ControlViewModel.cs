using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// View model of one control (field) on a form. Place and size come from the field's fixed
    /// layout, in unscaled form units, and are given scaled by the form's ScaleRatio. Every
    /// property change of the field is raised again under the same name, so bindings named after
    /// field properties follow the field.
    /// </summary>
    public abstract class ControlViewModel : ControlViewModelBase
    {
        private readonly FormViewModel m_Form;
        private bool m_IsListening;
        private Geometry m_Clip;
        private string m_FormattedText;

        protected ControlViewModel(FormViewModel form, IField field)
        {
            m_Form = form;
            Field = field;
            StartListening();
        }

        /// <summary>
        /// The field drawn by this control.
        /// </summary>
        public IField Field { get; }

        public override FormViewModel Form => m_Form;

        public override object Model => Field;

        public string Name => Field?.Name;

        public ControlType Type => Field?.Type ?? default(ControlType);

        public override bool IsLocked => Field != null && Field.Locked;

        public int TabIndex => Field?.TabIndex ?? 0;

        public override int ZOrder
        {
            get { return Field?.ZOrder ?? 0; }
            set
            {
                if (Field != null && Field.ZOrder != value)
                {
                    Field.ZOrder = value;
                    OnPropertyChanged(nameof(ZOrder));
                }
            }
        }

        public override double Left
        {
            get { return FixedLayout == null ? 0D : FixedLayout.Left * ScaleX; }
            set { SetLayoutValue(value / ScaleX, FixedLayout?.Left, v => FixedLayout.Left = v, nameof(Left)); }
        }

        public override double Top
        {
            get { return FixedLayout == null ? 0D : FixedLayout.Top * ScaleY; }
            set { SetLayoutValue(value / ScaleY, FixedLayout?.Top, v => FixedLayout.Top = v, nameof(Top)); }
        }

        public override double Width
        {
            get { return FixedLayout == null ? double.NaN : Math.Max(0D, FixedLayout.Width * ScaleX); }
            set { SetLayoutValue(value / ScaleX, FixedLayout?.Width, v => FixedLayout.Width = v, nameof(Width)); }
        }

        public override double Height
        {
            get { return FixedLayout == null ? double.NaN : Math.Max(0D, FixedLayout.Height * ScaleY); }
            set { SetLayoutValue(value / ScaleY, FixedLayout?.Height, v => FixedLayout.Height = v, nameof(Height)); }
        }

        public override Visibility Visible => Field != null && Field.Visible ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The part of the control that is drawn (null: all of it), as when a control aligned to
        /// a data grid column is cut at the grid's edge.
        /// </summary>
        public Geometry Clip
        {
            get { return m_Clip; }
            set { SetProperty(ref m_Clip, value); }
        }

        /// <summary>
        /// The field text in its display format, as SetFormattedText made it.
        /// </summary>
        public string FormattedText => m_FormattedText;

        /// <summary>
        /// The skin the controls are drawn in (Classic or Material).
        /// </summary>
        public string Skin => SkinHelper.Skin;

        public Brush MaterialPrimaryBrush => Material.CreateBrush(null, Material.PrimaryColor);

        public Brush MaterialBorderBrush => Material.CreateBrush(null, Material.BorderColor);

        public Brush MaterialBorderLightBrush => Material.CreateBrush(null, Material.BorderColor, 0.6);

        /// <summary>
        /// Text on a disabled control: the surface's text colour, lightened.
        /// </summary>
        public Brush MaterialOnDisabledBrush => Material.CreateBrush(null, Material.OnSurfaceColor, 0.62);

        private IFixedLayout FixedLayout => Field?.Layout as IFixedLayout;

        private double ScaleX => m_Form == null || m_Form.ScaleX <= 0 ? 1D : m_Form.ScaleX;

        private double ScaleY => m_Form == null || m_Form.ScaleY <= 0 ? 1D : m_Form.ScaleY;

        /// <summary>
        /// Raises the scaled values again after the form's scale changed. Subclasses add the
        /// values of their own that depend on the scale (font size, padding...).
        /// </summary>
        public virtual void ScaleControl()
        {
            OnPropertyChanged(nameof(Left));
            OnPropertyChanged(nameof(Top));
            OnPropertyChanged(nameof(Width));
            OnPropertyChanged(nameof(Height));
            OnPropertyChanged(nameof(Position));
            OnPropertyChanged(nameof(ActualSize));
        }

        /// <summary>
        /// Called by the form once the control is in its control list.
        /// </summary>
        internal void AttachedToForm()
        {
            StartListening();
        }

        /// <summary>
        /// Called by the form once the control left its control list: the field is no longer
        /// followed and the children leave the form too.
        /// </summary>
        internal void DetachedFromForm()
        {
            StopListening();

            if (Children is ChildControlCollection children && !ReferenceEquals(children.Owner, m_Form))
            {
                children.DetachEventListener();
            }
        }

        /// <summary>
        /// Raises the field's property change on this view model, together with the values
        /// derived from it.
        /// </summary>
        protected virtual void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            string name = args.PropertyName ?? string.Empty;

            OnPropertyChanged(name);

            switch (name)
            {
                case "Left":
                case "Top":
                    OnPropertyChanged(nameof(Position));
                    break;
                case "Width":
                case "Height":
                    OnPropertyChanged(nameof(Position));
                    OnPropertyChanged(nameof(ActualSize));
                    break;
                case "Locked":
                    OnPropertyChanged(nameof(IsLocked));
                    break;
            }
        }

        /// <summary>
        /// Makes FormattedText: the text in the display format. A number is formatted as a
        /// number ("#,##0.00"), a date as a date ("dd/MM/yyyy"); other text, or no format, stays
        /// as it is.
        /// </summary>
        protected void SetFormattedText(string displayFormat, string text)
        {
            string formatted = text;

            if (!string.IsNullOrEmpty(displayFormat) && !string.IsNullOrEmpty(text))
            {
                try
                {
                    if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out double number))
                    {
                        formatted = number.ToString(displayFormat, CultureInfo.CurrentCulture);
                    }
                    else if (System.DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out System.DateTime date))
                    {
                        formatted = date.ToString(displayFormat, CultureInfo.CurrentCulture);
                    }
                }
                catch (FormatException)
                {
                    formatted = text;
                }
            }

            if (m_FormattedText != formatted)
            {
                m_FormattedText = formatted;
                OnPropertyChanged(nameof(FormattedText));
            }
        }

        public override string ToString()
        {
            return Field?.ToString() ?? base.ToString();
        }

        private void SetLayoutValue(double value, int? current, Action<int> setter, string propertyName)
        {
            if (current == null || double.IsNaN(value) || double.IsInfinity(value))
            {
                return;
            }

            int unscaled = (int)Math.Round(value);
            if (unscaled != current.Value)
            {
                setter(unscaled);
                OnPropertyChanged(propertyName);
                OnPropertyChanged(nameof(Position));
                OnPropertyChanged(nameof(ActualSize));
            }
        }

        private void StartListening()
        {
            if (!m_IsListening && Field is INotifyPropertyChanged notify)
            {
                PropertyChangedEventManager.AddHandler(notify, OnFieldPropertyChangedHandler, string.Empty);
                m_IsListening = true;
            }
        }

        private void StopListening()
        {
            if (m_IsListening && Field is INotifyPropertyChanged notify)
            {
                PropertyChangedEventManager.RemoveHandler(notify, OnFieldPropertyChangedHandler, string.Empty);
                m_IsListening = false;
            }
        }

        private void OnFieldPropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            OnFieldPropertyChanged(sender, args);
        }
    }
}
