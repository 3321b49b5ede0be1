/*
 * Binds a list box field to WPF. On top of the item list built by the base class, it adds drop
 * handling, pass-through of the list index and scroll position, colors and font values, and a set
 * of Material skin brushes. Commands call TriggerEvent with the field's handlers; OnDrop first
 * stores the dropped files on the field. The Material brushes use the field's colors only when
 * those colors were explicitly set, and color changes re-announce a Material brush only while the
 * Material skin is active. ScaleControl re-announces FontSize after the base scaling.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DragDrop = System.Windows.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    public class ListBoxViewModel : ListBasedViewModel<IListBoxField>
    {
        /// <summary>
        /// Property ids passed to HasPropertyValue to ask whether ForeColor and BackColor hold an
        /// explicitly set value.
        /// </summary>
        private const ushort ForeColorPropertyId = 105;
        private const ushort BackColorPropertyId = 106;

        #region Constructor
        /// <summary>
        /// Each command ignores its parameter, except OnDrop, which passes it to FireOnDrop.
        /// </summary>
        public ListBoxViewModel(FormViewModel form, IListBoxField field) : base(form, field)
        {
            OnChange = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnChange", Field.OnChange);
                    }
                );
            OnDblClick = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnDblClick", Field.OnDblClick);
                    }
                );
            OnDrop = new DelegateCommand(
                    parameter =>
                    {
                        FireOnDrop(parameter);
                    }
                );
            OnGotFocus = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnGotFocus", Field.OnGotFocus);
                    }
                );
            OnLostFocus = new DelegateCommand(
                    (p) =>
                    {
                        TriggerEvent("OnLostFocus", Field.OnLostFocus);
                    }
                );
        }
        #endregion

        #region Public Properties
        public bool AllowDrop
        {
            get { return Field.AllowDrop; }
        }

        public Brush BackColor
        {
            get
            {
                LookColor color = Field.BackColor;
                return (color == null) ? null : color.ToSolidColorBrush();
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

        public System.Windows.Media.FontFamily FontName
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

        public int ListIndex
        {
            get
            {
                return Field.ListIndex;
            }
            set
            {
                // Only a real change is written to the field and announced, so assigning the
                // current index again does nothing.
                if (value != Field.ListIndex)
                {
                    Field.ListIndex = value;
                    this.OnPropertyChanged("ListIndex");
                }
            }
        }

        LookColor OnlyIfSetForeColor
        {
            get
            {
                // Returns null unless ForeColor was explicitly set, so the Material brushes get
                // null instead of whatever ForeColor reports when it is unset.
                if (!Field.HasPropertyValue(ForeColorPropertyId))
                    return null;
                return Field.ForeColor;
            }
        }

        LookColor OnlyIfSetBackColor
        {
            get
            {
                // Same rule as OnlyIfSetForeColor, applied to BackColor.
                if (!Field.HasPropertyValue(BackColorPropertyId))
                    return null;
                return Field.BackColor;
            }
        }

        public Brush MaterialOnBrush
        {
            get
            {
                // Passes the explicit foreground color or null, with the skin's OnSurfaceColor as
                // the second argument.
                return ixrinia.Utilities.UI.Material.CreateBrush(OnlyIfSetForeColor, ixrinia.Utilities.UI.Material.OnSurfaceColor, 0);
            }
        }

        public Brush MaterialBrush
        {
            get
            {
               // Passes the explicit background color or null, with the skin's SurfaceColor as the
               // second argument.
               return ixrinia.Utilities.UI.Material.CreateBrush(OnlyIfSetBackColor, ixrinia.Utilities.UI.Material.SurfaceColor, 0);
            }
        }

        public Brush MaterialHoverBrush
        {
            get
            {
                // The hover, selected, focused and pressed brushes all pass the explicit BackColor
                // and the skin's BorderColor. They differ only in the last argument: 0.9, 0.8, 0.7
                // and 0.5.
                return ixrinia.Utilities.UI.Material.CreateBrush(OnlyIfSetBackColor, ixrinia.Utilities.UI.Material.BorderColor,0.9);
            }
        }

        public Brush MaterialSelectedBrush
        {
            get
            {
                return ixrinia.Utilities.UI.Material.CreateBrush(OnlyIfSetBackColor, ixrinia.Utilities.UI.Material.BorderColor,0.8);
            }
        }

        public Brush MaterialFocusedBrush
        {
            get
            {
                return ixrinia.Utilities.UI.Material.CreateBrush(OnlyIfSetBackColor, ixrinia.Utilities.UI.Material.BorderColor,0.7);
            }
        }

        public Brush MaterialPressedBrush
        {
            get
            {
                return ixrinia.Utilities.UI.Material.CreateBrush(OnlyIfSetBackColor, ixrinia.Utilities.UI.Material.BorderColor,0.5);
            }
        }

        public DelegateCommand OnChange { get; }

        public DelegateCommand OnDblClick { get; }

        public DelegateCommand OnDrop { get; }

        public DelegateCommand OnGotFocus { get; }

        public DelegateCommand OnLostFocus { get; }

        public bool Sorted
        {
            get
            {
                return Field.Sorted;
            }
        }

        public bool TabStop
        {
            get
            {
                return Field.TabStop;
            }
        }

        public string ToolTipText
        {
            get
            {
                if (string.IsNullOrEmpty(Field.ToolTipText))
                    return null;

                return Field.ToolTipText;
            }
        }

        public int TopIndex
        {
            get
            {
                return Field.TopIndex;
            }
            set
            {
                // Written through to the field without a change notification.
                Field.TopIndex = value;
            }
        }
        #endregion

        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnFieldPropertyChanged(sender, args);

            // Only ForeColor and BackColor are handled here, and only under the Material skin. A
            // BackColor change re-announces MaterialBrush alone, not the hover, selected, focused
            // or pressed brushes.
            switch (args.PropertyName)
            {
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

        public override void ScaleControl()
        {
            base.ScaleControl();
            // Re-announced after the base scaling, so the bound size is recomputed through
            // ScaleFontSize.
            OnPropertyChanged("FontSize");
        }

        private void FireOnDrop(object parameter)
        {
            {
                // A string array replaces DroppedFiles with a new Collection of its entries. Any
                // other payload, null included, empties the existing collection instead.
                if (parameter is string[] files)
                {
                    Field.DroppedFiles = new Collection(files);
                }
                else
                {
                    Field.DroppedFiles.Clear();
                }
            }

            // Runs after DroppedFiles is updated, so the handler reads the files of this drop.
            TriggerEvent("OnDrop", Field.OnDrop);
        }

    }
}
