/*
 * Base for screen layouts that supply a default size, padding and font scaling, while saving a
 * user-chosen width and height in the screen's property bag. Stored values exclude a fixed margin
 * of 18 in width and 8 in height. The margin is removed on set and added back on get, so a value
 * that is set reads back unchanged. Until a value is stored, the subclass's default size is
 * returned.
 */
using System.Drawing;
using ixrinia.Fields.Interfaces;
using ixrinia.Configuration;
using ixrinia.Objects;
using ixrinia.Utilities.Win32Pinvoke;

namespace ixrinia.ApplicationContext
{
    public abstract class ScreenLayout : IScreenLayout
    {
        public const int MASTERFORM_CXMIN = 728;
        public const int MASTERFORM_CYMIN = 448;

        protected LayoutManager LayoutManager { get; private set; }
        protected Screen Screen { get; private set; }
        protected PropertyBag ScreenPropertyBag { get; private set; }
        protected ISettings Settings { get; set; }

        /// <summary>
        /// Settings is read from the screen, so screen must not be null.
        /// </summary>
        public ScreenLayout(LayoutManager layoutManager, Screen screen, PropertyBag propertyBag)
        {
            LayoutManager = layoutManager;
            Screen = screen;
            ScreenPropertyBag = propertyBag;
            Settings = screen.Settings;
        }

        public virtual int Left
        {
            get { return 0; }
            // In this class the position is fixed at 0,0 and the setters refuse changes;
            // subclasses may override this.
            set { throw new System.InvalidOperationException(); }
        }

        public virtual int Top
        {
            get { return 0; }
            set { throw new System.InvalidOperationException(); }
        }

        public virtual int Width
        {
            get { return GetStoredWidth(DefaultScreenSize().Width); }
            set
            {
                // For example, setting Width to 800 stores 782 under key 103, and the getter adds
                // 18 back to return 800.
                value -= 18;
                ScreenPropertyBag.Set((ushort)103, value);
            }
        }

        public virtual int Height
        {
            get { return GetStoredHeight(DefaultScreenSize().Height); }
            set
            {
                value -= 8;
                ScreenPropertyBag.Set((ushort)104, value);
            }
        }

        public virtual int PopupLeft { get; set; }
        public virtual int PopupTop { get; set; }
        public virtual int PopupWidth { get; set; }
        public virtual int PopupHeight { get; set; }

        public abstract Thickness Padding { get; }

        public virtual void ResetLayout()
        {
        }

        public bool MaintainAspectRatio
        {
            get
            {
                // Screens wider than 80 columns or taller than 25 rows use the 27x132 setting; all
                // others use the 24x80 one.
                if (Screen.HostScreen.LogicalColumns > 80 || Screen.HostScreen.LogicalRows > 25) return Settings.Display.Maintain27x132FontAspectRatio;
                return this.Settings.Display.Maintain24x80FontAspectRatio;
            }
        }

        public abstract Size DefaultScreenSize();
        protected int GetStoredWidth(int defaultWidth)
        {
            // An unset key falls back to the given default rather than to the 0 passed to Get.
            if (ScreenPropertyBag.IsSet((ushort)103))
                return ScreenPropertyBag.Get((ushort)103, 0) + 18;
            else
                return defaultWidth;
        }

        protected int GetStoredHeight(int defaultHeight)
        {
            if (ScreenPropertyBag.IsSet((ushort)104))
                return ScreenPropertyBag.Get((ushort)104, 0) + 8;
            else
                return defaultHeight;
        }
        
        public const int CxClientDefault = 636;
        public const int CyClientDefault = 357;
        public abstract LOGFONT ScaleFont(FieldLayout field, LOGFONT logFont, int avgCharWidth, int avgCharHeight);
    }
}
