/*
 * Abstract base for a field's on-screen layout. Position and size are kept in a property bag that
 * is fetched through a callback on every access, and each getter passes an overridable default to
 * that bag. Setters store values as Int16. Derived classes supply font metrics, font updates,
 * copying from another layout, text measurement and the dispose logic, which runs from both
 * Dispose and the finalizer.
 */
using System;
using System.Drawing;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities.DotNet;
using Math = System.Math;

namespace ixrinia.ApplicationContext
{
    public abstract class FieldLayout : IFieldLayout
    {
        protected FieldLayout(LayoutManager layoutManager, ScreenLayout screenLayout, Field field, Func<PropertyBag> propertyBagCallback)
        {
            LayoutManager = layoutManager;
            ScreenLayout = screenLayout;
            Field = field;
            PropertyBagCallback = propertyBagCallback;
        }

        public virtual int Left { get => PropertyBag.Get(Property.Left, LeftDefault); set => PropertyBag.Set(Property.Left, (Int16) value); }

        public virtual int LeftDefault => 0;

        public virtual string FontName => Field.FontName;

        public virtual string[] FontFamilies => new string[] {Field.FontName};

        public abstract int FontSize { get; }

        public abstract int FontCharHeight { get; }

        public abstract int FontCharAvgWidth { get; }

        public virtual int Top { get => PropertyBag.Get(Property.Top, TopDefault); set => PropertyBag.Set(Property.Top, (Int16) value); }

        public virtual int TopDefault => 0;

        public virtual int Height
        {
            // A negative value coming from the bag or the default is clamped, so a stored -5 reads
            // back as 0.
            get => Math.Max(PropertyBag.Get(Property.Height, HeightDefault), 0);
            set
            {
                // Negatives are rejected before the Int16 cast, so the bag is never given a
                // negative height through this setter.
                if (value < 0)
                    throw new ArgumentException("Height must be non-negative");
                PropertyBag.Set(Property.Height, (Int16) value);
            }
        }

        public virtual int HeightDefault => 0;

        public virtual int Width
        {
            // Clamped the same way as Height, so Width never reads below 0.
            get => Math.Max(PropertyBag.Get(Property.Width, WidthDefault), 0);
            set
            {
                if (value < 0)
                    throw new ArgumentException("Width must be non-negative");
                PropertyBag.Set(Property.Width, (Int16) value);
            }
        }

        public virtual int WidthDefault => 0;

        protected LayoutManager LayoutManager { get; private set; }
        protected ScreenLayout ScreenLayout { get; private set; }
        protected Field Field { get; private set; }
        /// <summary>
        /// The callback is called again on each access rather than cached, so every read and write
        /// uses whatever bag the callback returns at that moment.
        /// </summary>
        protected PropertyBag PropertyBag => PropertyBagCallback();
        protected Func<PropertyBag> PropertyBagCallback { get; private set; }

        protected HostField HostField => Field.HostField;

        protected bool MaintainAspectRatio
        {
            get
            {
                var screen = Field.Screen;
                // A host screen wider than 80 columns or taller than 25 rows uses the 27x132
                // setting, e.g. 132 columns and 27 rows; an 80 by 24 screen falls through to the
                // 24x80 setting.
                if (screen.HostScreen.LogicalColumns > 80 || screen.HostScreen.LogicalRows > 25) //support to 26 x 107 mapping from output 80 or 24 x 80 font ratio output
                    return screen.Settings.Display.Maintain27x132FontAspectRatio;
                return screen.Settings.Display.Maintain24x80FontAspectRatio;
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~FieldLayout()
        {
            // Passes false so a derived Dispose can tell a finalizer run from an explicit call.
            Dispose(false);
        }

        protected abstract void Dispose(bool dispose);

        #endregion

        public abstract void UpdateFont();

        public abstract void Copy(FieldLayout fieldLayout);

        public abstract Size CalculateTextSize(string text);
    }
}
