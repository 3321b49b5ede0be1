using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using FontFamily = System.Windows.Media.FontFamily;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Base of every view model that draws part of a form: the form itself and each control on it.
    /// It holds what the view needs from any of them: place and size, parent and children, the
    /// WPF control made for it, and the helpers that turn field values into display values.
    /// </summary>
    public abstract class ControlViewModelBase : ObservableObject
    {
        private ControlViewModelBase m_Parent;
        private Control m_Control;
        private IDispatcher m_Dispatcher;
        private bool? m_IsDesigner;
        private ImageSource m_ControlImage;

        /// <summary>
        /// The font family used when a field names none.
        /// </summary>
        public const string DefaultFontName = "Segoe UI";

        /// <summary>
        /// The font size, in points, used when a field gives none.
        /// </summary>
        public const double DefaultFontSize = 9;

        /// <summary>
        /// Converts a size in points (1/72 inch) into WPF device independent pixels (1/96 inch):
        /// 9 pt gives 12 px.
        /// </summary>
        public static double ConvertFontPointsToPixels(double points)
        {
            return points * 96D / 72D;
        }

        /// <summary>
        /// The form the control is drawn on; a form returns itself.
        /// </summary>
        public abstract FormViewModel Form { get; }

        /// <summary>
        /// The object drawn: the field of a control, the screen of a form.
        /// </summary>
        public abstract object Model { get; }

        /// <summary>
        /// The field ID; children name their owner by it (IField.ParentID). A form has -1, the
        /// ParentID of the fields that sit directly on it.
        /// </summary>
        public virtual int ID => Model is IField modelField ? modelField.ID : -1;

        public virtual IDispatcher Dispatcher
        {
            get { return m_Dispatcher ?? Form?.Dispatcher; }
            protected set { m_Dispatcher = value; }
        }

        /// <summary>
        /// True while the form is shown in the designer: no script runs and no timer starts.
        /// </summary>
        public virtual bool IsDesigner
        {
            get { return m_IsDesigner ?? (Form != null && Form != this && Form.IsDesigner); }
            protected set { m_IsDesigner = value; }
        }

        /// <summary>
        /// The control (or form, or tab page...) that holds this one.
        /// </summary>
        public virtual ControlViewModelBase Parent
        {
            get { return m_Parent; }
            set
            {
                if (m_Parent != value)
                {
                    m_Parent = value;
                    OnPropertyChanged(nameof(Parent));
                }
            }
        }

        /// <summary>
        /// The controls placed in this one; null for a control that holds none.
        /// </summary>
        public IList<ControlViewModel> Children { get; protected set; }

        /// <summary>
        /// The WPF control made for this view model by the canvas (or key bar) that shows it.
        /// </summary>
        public Control Control
        {
            get { return m_Control; }
            set
            {
                if (m_Control != value)
                {
                    m_Control = value;
                    OnPropertyChanged(nameof(Control));
                }
            }
        }

        public abstract double Left { get; set; }

        public abstract double Top { get; set; }

        public abstract double Width { get; set; }

        public abstract double Height { get; set; }

        /// <summary>
        /// The place and size on the parent, in scaled units.
        /// </summary>
        public Rect Position => new Rect(SafeValue(Left), SafeValue(Top), SafeValue(Width), SafeValue(Height));

        /// <summary>
        /// The size the control takes on screen.
        /// </summary>
        public virtual Size ActualSize => new Size(SafeValue(Width), SafeValue(Height));

        public virtual Visibility Visible => Visibility.Visible;

        /// <summary>
        /// The place in the z order of the parent's children (higher is drawn on top); a form
        /// has none.
        /// </summary>
        public virtual int ZOrder
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// True when the control may not be moved or sized in the designer; a form never is.
        /// </summary>
        public virtual bool IsLocked => false;

        public bool Locked => IsLocked;

        /// <summary>
        /// True for a control shown in a native window of its own (ActiveX), which WPF content
        /// cannot cover.
        /// </summary>
        public virtual bool IsWindowedControl => false;

        /// <summary>
        /// The image that stands for the control in the designer (tool box, tab order, lists).
        /// </summary>
        public ImageSource ControlImage => m_ControlImage ?? (m_ControlImage = CreateControlImage());

        protected virtual ImageSource CreateControlImage()
        {
            return ResourceHelper.LoadImage("lookUnknownImage");
        }

        /// <summary>
        /// True when other is one of the controls held by this one, at any depth.
        /// </summary>
        public bool IsAncestorOf(ControlViewModelBase other)
        {
            for (ControlViewModelBase parent = other?.Parent; parent != null; parent = parent.Parent)
            {
                if (ReferenceEquals(parent, this))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the view model of the field with the given ID among the children, at any depth.
        /// </summary>
        public ControlViewModel FindControl(int fieldId)
        {
            if (Children == null)
            {
                return null;
            }

            foreach (ControlViewModel child in Children)
            {
                if (child?.Field == null)
                {
                    continue;
                }

                if (child.Field.ID == fieldId)
                {
                    return child;
                }

                ControlViewModel found = child.FindControl(fieldId);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the view model of a field among the children, at any depth.
        /// </summary>
        public ControlViewModel FindControl(IField field)
        {
            if (Children == null || field == null)
            {
                return null;
            }

            foreach (ControlViewModel child in Children)
            {
                if (child == null)
                {
                    continue;
                }

                if (ReferenceEquals(child.Field, field))
                {
                    return child;
                }

                ControlViewModel found = child.FindControl(field);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Raises an event of the model (field or screen) with the script (runnable) it names.
        /// </summary>
        protected virtual TriggerResult TriggerEvent(string propertyName, string runnableName)
        {
            if (!(Model is INotifyEventTriggered target))
            {
                return TriggerResult.NoContext;
            }

            return target.TriggerEvent(propertyName, runnableName, null);
        }

        /// <summary>
        /// A picture path, or the fallback when the path is empty. Relative paths stay relative:
        /// the image controls resolve them against the data folder.
        /// </summary>
        protected static string MakeImage(string picture, string fallback = "")
        {
            return string.IsNullOrWhiteSpace(picture) ? fallback : picture.Trim();
        }

        /// <summary>
        /// Turns a Windows style mnemonic ("&amp;File", "&amp;&amp;" for a plain ampersand) into
        /// the WPF access key form ("_File") when the field uses mnemonics; otherwise the text
        /// stays as it is.
        /// </summary>
        protected static string ConvertMnemonic(string text, bool useMnemonic)
        {
            if (string.IsNullOrEmpty(text) || !useMnemonic || text.IndexOf('&') < 0)
            {
                return text;
            }

            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '&')
                {
                    if (i + 1 < text.Length && text[i + 1] == '&')
                    {
                        result.Append('&');
                        i++;
                    }
                    else if (i + 1 < text.Length)
                    {
                        result.Append('_');
                    }
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// As ConvertMnemonic, but first doubles each underscore of the text, so WPF shows it
        /// instead of taking it for an access key: "A_B &amp;Go" gives "A__B _Go".
        /// </summary>
        protected static string ConvertMnemonicAndUnderscore(string text, bool useMnemonic)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return ConvertMnemonic(text.Replace("_", "__"), useMnemonic);
        }

        /// <summary>
        /// The font family of the field; else the one of its classic layout; else the default.
        /// </summary>
        protected FontFamily GetFontFamily()
        {
            string fontName = (Model as IFontFacet)?.FontName;

            if (string.IsNullOrWhiteSpace(fontName))
            {
                fontName = ((Model as IField)?.Layout as IClassicFieldLayout)?.FontName;
            }

            return new FontFamily(string.IsNullOrWhiteSpace(fontName) ? DefaultFontName : fontName);
        }

        /// <summary>
        /// The font size of the field in points; else the one of its classic layout; else the
        /// default.
        /// </summary>
        protected double GetFontSize()
        {
            if (Model is IFontFacet font && font.FontSize > 0)
            {
                return font.FontSize;
            }

            if ((Model as IField)?.Layout is IClassicFieldLayout layout && layout.FontSize > 0)
            {
                return layout.FontSize;
            }

            return DefaultFontSize;
        }

        /// <summary>
        /// A size in points as pixels at the form's vertical scale.
        /// </summary>
        protected double ScaleFontSize(double points)
        {
            double scale = Form?.ScaleY ?? 1D;
            return ConvertFontPointsToPixels(points) * (scale > 0 ? scale : 1D);
        }

        private static double SafeValue(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? 0D : value;
        }
    }
}
