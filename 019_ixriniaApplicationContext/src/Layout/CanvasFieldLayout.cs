/*
 * Holds the fixed position and size of one field on a canvas screen. Left, Top, Width and Height
 * are stored in a property bag that a callback supplies again on every access. A getter falls back
 * to its matching Default property when the bag has no entry. CanvasScreenLayout.ApplyLayout fills
 * in those defaults, and until it does each default is -1. Each setter writes to the bag and then
 * raises the change callback with the property's name.
 */
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext.Layout
{
    /// <inheritdoc cref="IFieldLayout" />
    /// <inheritdoc cref="IFixedLayout" />
    public class CanvasFieldLayout : IFieldLayout, IFixedLayout
    {
        /// <summary>
        /// These keys identify this layout's entries in the property bag. CanvasScreenLayout uses
        /// the same numbers in its own bag.
        /// </summary>
        private const ushort LeftKey = 101;
        private const ushort TopKey = 102;
        private const ushort WidthKey = 103;
        private const ushort HeightKey = 104;

        /// <summary>
        /// This callback is called on every property access and its result is never cached. Each
        /// read and write therefore goes to whichever bag the callback returns at that moment.
        /// </summary>
        private GetPropertyBagDelegate PropertyBagCallback { get; }

        private NotifyPropertyChangedDelegate NotifyPropertyChanged { get; }

        private PropertyBag PropertyBag => PropertyBagCallback();

        public int Left
        {
            // A value stored in the bag takes precedence. When there is none, the default computed
            // by the screen layout is used.
            get => PropertyBag.Get(LeftKey, LeftDefault);
            set
            {
                // The value is stored before the notification, so listeners that read Left see the
                // new value.
                PropertyBag.Set(LeftKey, value);
                OnNotifyFieldPropertyChanged(nameof(Left));
            }
        }
        /// <summary>
        /// The field is nullable so that "never assigned" can be told apart from a real value. The
        /// getter maps the unassigned state to -1.
        /// </summary>
        private int? m_LeftDefault;

        public int LeftDefault
        {
            get => m_LeftDefault ?? -1;
            set => m_LeftDefault = value;
        }

        public int Top
        {
            get => PropertyBag.Get(TopKey, TopDefault);
            set
            {
                PropertyBag.Set(TopKey, value);
                OnNotifyFieldPropertyChanged(nameof(Top));
            }
        }
        private int? m_TopDefault;

        public int TopDefault
        {
            get => m_TopDefault ?? -1;
            set => m_TopDefault = value;
        }

        public int Width
        {
            get => PropertyBag.Get(WidthKey, WidthDefault);
            set
            {
                PropertyBag.Set(WidthKey, value);
                OnNotifyFieldPropertyChanged(nameof(Width));
            }
        }
        private int? m_WidthDefault;

        public int WidthDefault
        {
            get => m_WidthDefault ?? -1;
            set => m_WidthDefault = value;
        }

        public int Height
        {
            get => PropertyBag.Get(HeightKey, HeightDefault);
            set
            {
                PropertyBag.Set(HeightKey, value);
                OnNotifyFieldPropertyChanged(nameof(Height));
            }
        }
        private int? m_HeightDefault;

        public int HeightDefault
        {
            get => m_HeightDefault ?? -1;
            set => m_HeightDefault = value;
        }

        /// <summary>
        /// The two delegates are kept: one to find the property bag and one to report changes.
        /// </summary>
        internal CanvasFieldLayout(Field field,
            GetPropertyBagDelegate propertyBagCallback,
            NotifyPropertyChangedDelegate notifyPropertyChanged)
        {
            PropertyBagCallback = propertyBagCallback;
            NotifyPropertyChanged = notifyPropertyChanged;
        }

        public void ApplyLayout()
        {
            
        }

        public void ResetLayout()
        {
        }

        public void VoidLayout()
        {
        }

        public void Copy(IFieldLayout fieldLayout)
        {
        }

        private void OnNotifyFieldPropertyChanged(string propertyName)
        {
            // The change callback may be null. In that case the setters only store the value.
            NotifyPropertyChanged?.Invoke(propertyName);
        }
    }
}
