using ixrinia.Configuration;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Provides a base class for constructing a fixed screen layout.
    /// </summary>
    public abstract class FixedScreenLayoutBase : IScreenLayout, IFixedLayout
    {
        /// <summary>
        /// Minimum client pixel width.
        /// </summary>
        public const int MASTERFORM_CXMIN = 728;

        /// <summary>
        /// Minimum client pixel height.
        /// </summary>
        public const int MASTERFORM_CYMIN = 448;

        /// <summary>
        /// Default client pixel width for a 80-column screen.
        /// </summary>
        public const int CxClientDefault = 636;

        /// <summary>
        /// Default client pixel height for a 24-row screen.
        /// </summary>
        public const int CyClientDefault = 357;

        /// <summary>
        /// Padding around the edges of the screen.
        /// </summary>
        public abstract Thickness Padding { get; }

        /// <summary>
        /// Returns the default screen size based on the device.
        /// </summary>
        /// <returns>The default screen size.</returns>
        public abstract Size DefaultScreenSize();

        /// <summary>
        /// Applies the screen layout information.
        /// </summary>
        public abstract void ApplyLayout();

        /// <summary>
        /// Returns a copy of logFont adjusted for the field, based on the average character cell
        /// size in pixels.
        /// </summary>
        public abstract Win32Pinvoke.LOGFONT ScaleFont(IFieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight);

        /// <summary>
        /// Gets the <see cref="Screen"/> associated with the layout.
        /// </summary>
        protected Screen Screen { get; }

        /// <summary>
        /// Gets the <see cref="Screen"/>s <see cref="PropertyBag"/>.
        /// </summary>
        protected PropertyBag ScreenPropertyBag { get; }

        /// <summary>
        /// Gets or sets the settings of the associated <see cref="Screen"/>.
        /// </summary>
        protected ISettings Settings { get; set; }

        /// <summary>
        /// Gets the cache of FontHandles.
        /// </summary>
        protected FontHandleCache FontHandleCache { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="FixedScreenLayoutBase"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="propertyBag">Pointer to the screens bag <see cref="PropertyBag"/>.</param>
        protected FixedScreenLayoutBase( Screen screen, PropertyBag propertyBag, FontHandleCache fontHandleCache )
        {
            // The screen must be non-null; its Settings are read here, so later changes to the
            // screen's settings object are seen only if the same instance is shared.
            Screen = screen;
            ScreenPropertyBag = propertyBag;
            Settings = screen.Settings;
            FontHandleCache = fontHandleCache;
        }

        #region ScreenLayout

        /// <summary>
        /// The left edge of the frame.
        /// </summary>
        public virtual int Left
        {
            // A fixed layout is always anchored at the origin; setting Left is not supported and
            // throws.
            get { return 0; }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// The top edge of the frame.
        /// </summary>
        public virtual int Top
        {
            // As with Left, the top edge is always zero and cannot be set.
            get { return 0; }
            set { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// The width of the client area of the frame. 
        /// </summary>
        public virtual int Width
        {
            // Returns the stored client width plus 18, or the device default when nothing is
            // stored.
            get 
            {
                //  Account for left and right shadow
                return GetStoredWidth( DefaultScreenSize().Width );
            }
            // The stored value excludes the 18 shadow pixels, so setting 654 stores 636 and
            // reading it back gives 654 again.
            set     
            {
                //  Account for left and right shadows.
                value -= 18;
                ScreenPropertyBag.Set((ushort)Fields.ScreenPropertyCodes.FormWidth, value);
            }
        }

        /// <summary>
        /// The height of the client area of the frame.
        /// </summary>
        public virtual int Height
        {
            // Returns the stored client height plus 8, or the device default when nothing is
            // stored.
            get 
            {
                //  Account for top and bottom shadows.
                return GetStoredHeight( DefaultScreenSize().Height );
            }
            // The stored value excludes the 8 shadow pixels, so setting 365 stores 357 and reading
            // it back gives 365 again.
            set     
            {
                //  Account for top and bottom shadows.
                value -= 8;
                ScreenPropertyBag.Set((ushort)Fields.ScreenPropertyCodes.FormHeight, value);
            }
        }
        #endregion

        #region PopupLayout
        /// <summary>
        /// The left edge of the frame.
        /// </summary>
        public virtual int PopupLeft { get; set; }

        /// <summary>
        /// The top edge of the frame.
        /// </summary>
        public virtual int PopupTop { get; set; }

        /// <summary>
        /// The width of the client area of the frame. 
        /// </summary>
        public virtual int PopupWidth { get; set; }
      
        /// <summary>
        /// The height of the client area of the frame.
        /// </summary>
        public virtual int PopupHeight { get; set; }
        #endregion

        /// <summary>
        /// Resets the location, width and height of the layout.        
        /// </summary>
        public virtual void ResetLayout()
        {
            //  In fixed layout mode the layout does not change
        }

        /// <summary>
        /// Create a font to match the display attribute.
        /// </summary>
        /// <returns>The font</returns>
        public (FontHandle, FontHandle) CreateFont(DisplayAttribute displayAttribute, bool maintainRatio)
        {
            // Returns a pair of handles from the shared cache; this layout does not own their
            // lifetime.
            return FontHandleCache.CreateFont(displayAttribute, maintainRatio);
        }

        /// <summary>
        /// Gets a flag indicating whether the application is to maintain the aspect ratio for selected fonts.
        /// </summary>
        public bool MaintainAspectRatio
        {
            // A screen wider than 80 columns or taller than 25 rows counts as the 27x132 mode, so
            // a 25-row screen still uses the 24x80 setting.
            get
            {
                //  Determine if we are in 80x24 mode or 132x27 mode.
                if ( Screen.HostScreen.LogicalColumns > 80 || Screen.HostScreen.LogicalRows > 25 )
                {
                    return Settings.Display.Maintain27x132FontAspectRatio;
                }
                else
                {
                    return Settings.Display.Maintain24x80FontAspectRatio;
                }
            }
        }
        /// <summary>
        /// Gets the stored width or default width
        /// </summary>
        /// <param name="defaultWidth"></param>
        /// <returns></returns>
        protected int GetStoredWidth( int defaultWidth )
        {
            // Stale size entries are dropped first so that IsSet below reflects only sizes valid
            // for this screen.
            ResetUnversionedProperty( Fields.ScreenPropertyCodes.FormWidth );
            if ( ScreenPropertyBag.IsSet((ushort)Fields.ScreenPropertyCodes.FormWidth) )
            {
                // The stored value had the shadow width subtracted when set, so 18 is added back
                // here.
                return ScreenPropertyBag.Get((ushort)Fields.ScreenPropertyCodes.FormWidth, 0) + 18;
            }
            return defaultWidth;
        }

        /// <summary>
        /// Gets the stored height or default height.
        /// </summary>
        /// <param name="defaultHeight"></param>
        /// <returns></returns>
        protected int GetStoredHeight( int defaultHeight )
        {
            // Same pre-check as for width: unversioned height entries must be cleared before they
            // are read.
            ResetUnversionedProperty( Fields.ScreenPropertyCodes.FormHeight );
            if ( ScreenPropertyBag.IsSet((ushort)Fields.ScreenPropertyCodes.FormHeight) )
            {
                // Adds back the 8 shadow pixels removed by the Height setter.
                return ScreenPropertyBag.Get((ushort)Fields.ScreenPropertyCodes.FormHeight, 0) + 8;
            }
            return defaultHeight;
        }

        /// <summary>
        /// Remove the specified <paramref name="propertyCode"/> when the associated screen is versioned
        /// and the attribute has not been set.
        /// </summary>
        /// <param name="propertyCode">The property to remove from the property bag.</param>
        private void ResetUnversionedProperty( Fields.ScreenPropertyCodes propertyCode )
        {
            // Only for non-master forms without a shadow attribute; a size stored on such a screen
            // is removed rather than used.
            if ( !Screen.MasterForm && !Screen.IsSet(Fields.ScreenPropertyCodes.ShadowAttribute) && Screen.IsSet(propertyCode) )
            {
                Screen.Remove( propertyCode );
            }
        }

    }
}
