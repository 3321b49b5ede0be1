/*
 * Abstract base for fixed-size screen layouts, paired with a field layout type derived from
 * FixedFieldLayoutBase. Width and height are kept in the screen property bag with an offset
 * removed on set and added back on get, and fall back to DefaultScreenSize when nothing is stored.
 * Font creation is handed to a FontHandleCache shared across layouts. Create must run before these
 * members, because the property bag and cache are null until then. ResetLayout clears the popup
 * rectangle, and VoidLayout also drops the property bag.
 */
using System;
using System.Drawing;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities;

using DisplayAttrib = ixrinia.Configuration.DisplayAttribute;

namespace ixrinia.ApplicationContext
{
    public abstract class FixedScreenLayoutBase<TFieldLayout> : ScreenLayoutBase<TFieldLayout>, IFixedScreenLayout where TFieldLayout : FixedFieldLayoutBase, new()
    {
        #region Public Constants
        protected const int
            MASTERFORM_CXMIN = 728,
            MASTERFORM_CYMIN = 448;
        #endregion

        /// <summary>
        /// The popup rectangle lives only in these fields, not in the property bag, so ResetLayout
        /// zeroes it.
        /// </summary>
        private int m_PopupLeft;
        private int m_PopupTop;
        private int m_PopupWidth;
        private int m_PopupHeight;

        public abstract Thickness Padding { get; }

        /// <summary>
        /// Get screen default size
        /// </summary>
        /// <returns></returns>
        public abstract Size DefaultScreenSize();

        public abstract Win32Pinvoke.LOGFONT ScaleFont(IFieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight);

        #region Protected Properties
        protected PropertyBag ScreenPropertyBag { get; private set; }

        protected ISettings Settings => Screen.Settings;

        private FontHandleCache FontHandleCache { get; set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The base Create runs first so Screen is set. Width, Height, CreateFont and
        /// MaintainAspectRatio all depend on state assigned here.
        /// </summary>
        protected internal void Create(Screen screen, PropertyBag propertyBag, FontHandleCache fontHandleCache, MemoryPool<TFieldLayout> fieldLayoutMemoryPool)
        {
            Create(screen, fieldLayoutMemoryPool);
            ScreenPropertyBag = propertyBag;
            FontHandleCache = fontHandleCache;
        }

        /// <summary>
        /// left position of the screen
        /// </summary>
        public virtual int Left
        {
            // The screen origin is fixed at 0,0, and assigning Left or Top throws
            // InvalidOperationException.
            get => 0;
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Top position of the Screen
        /// </summary>
        public virtual int Top
        {
            get => 0;
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Width of the screen.
        /// </summary>
        public virtual int Width
        {
            get => GetStoredWidth(DefaultScreenSize().Width);
            set
            {
                // Stored as value minus 18, the inverse of GetStoredWidth: setting 800 stores 782,
                // and reading gives 782 + 18 = 800.
                value -= 18;
                ScreenPropertyBag.Set((ushort)ScreenPropertyCodes.Width, value);
            }
        }

        /// <summary>
        /// Height of the screen.
        /// </summary>
        public virtual int Height
        {
            get => GetStoredHeight(DefaultScreenSize().Height);
            set
            {
                // Stored as value minus 8: setting 600 stores 592, which GetStoredHeight reads
                // back as 600.
                value -= 8;
                ScreenPropertyBag.Set((ushort)ScreenPropertyCodes.Height, value);
            }
        }

        public virtual int PopupLeft
        {
            get => m_PopupLeft;
            set => m_PopupLeft = value;
        }

        public virtual int PopupTop
        {
            get => m_PopupTop;
            set => m_PopupTop = value;
        }

        public virtual int PopupWidth
        {
            get => m_PopupWidth;
            set => m_PopupWidth = value;
        }

        public virtual int PopupHeight
        {
            get => m_PopupHeight;
            set => m_PopupHeight = value;
        }

        public override void ResetLayout()
        {
            base.ResetLayout();
            m_PopupLeft = 0;
            m_PopupTop = 0;
            m_PopupWidth = 0;
            m_PopupHeight = 0;
        }

        internal override void VoidLayout()
        {
            base.VoidLayout();
            ScreenPropertyBag = null;
        }

        /// <summary>
        /// The returned handles belong to the shared cache and are disposed with it.
        /// FixedFieldLayoutBase keeps only FontHandle.Copy results.
        /// </summary>
        public (FontHandle Font, FontHandle FontOverstriked) CreateFont(DisplayAttrib displayAttribute, bool maintainRatio)
        {
            return FontHandleCache.CreateFont(displayAttribute, maintainRatio);
        }

        public bool MaintainAspectRatio
        {
            get
            {
                // Is the Host screen size is 27x132
                if (Screen.HostScreen.LogicalColumns > 80 || Screen.HostScreen.LogicalRows > 25)
                {
                    return Settings.Display.Maintain27x132FontAspectRatio;
                }
                return Settings.Display.Maintain24x80FontAspectRatio;
            }
        }

        protected int GetStoredWidth(int defaultWidth)
        {
            // The cleanup runs before the IsSet check, so a value removed here makes this call
            // return the default.
            ResetUnversionedProperty(ScreenPropertyCodes.Width);
            if (ScreenPropertyBag.IsSet((ushort)ScreenPropertyCodes.Width))
            {
                return ScreenPropertyBag.Get((ushort)ScreenPropertyCodes.Width, 0) + 18;
            }
            return defaultWidth;
        }

        protected int GetStoredHeight(int defaultHeight)
        {
            ResetUnversionedProperty(ScreenPropertyCodes.Height);
            if (ScreenPropertyBag.IsSet((ushort)ScreenPropertyCodes.Height))
            {
                return ScreenPropertyBag.Get((ushort)ScreenPropertyCodes.Height, 0) + 8;
            }
            return defaultHeight;
        }

        /// <summary>
        /// Reset property to not store virtual properties of the screen to the V2 property bag.
        /// </summary>
        private void ResetUnversionedProperty(ScreenPropertyCodes propertyCode)
        {
            // This applies only to non-master screens without the Version2Extensions flag. For
            // those, a width or height set on the Screen itself is removed before it is read.
            if (!Screen.MasterForm && !Screen.IsSet(ScreenPropertyCodes.Version2Extensions) && Screen.IsSet(propertyCode))
            {
                Screen.Remove(propertyCode);
            }
        }
        #endregion

    }

}
