/*
 * Provides a layout manager with fixed field layouts, a 6-pixel offset on the screen's left and
 * top, and field fonts scaled to the screen's size. MasterLayoutManager creates MasterScreenLayout
 * and MasterFieldLayout through its two factory methods. Each field layout receives the manager's
 * current ScreenLayout cast to MasterScreenLayout, so if ScreenLayout is not that type when a
 * field is created, the field layout gets null. ApplyLayout and ResetLayout do nothing for this
 * manager.
 */
using System;
using System.Linq;
using System.Drawing;
using ixrinia.ApplicationContext;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Repository.Interfaces;
using Object = ixrinia.Objects.Object;

namespace ixrinia.ApplicationContext
{
    public class MasterLayoutManager : LayoutManager
    {
        public MasterLayoutManager(Screen screen) : base(screen)
        {
        }

        public override void ApplyLayout()
        {
        }

        public override void ResetLayout()
        {
        }

        public override ScreenLayout CreateScreenLayout(Screen screen, PropertyBag propertyBag)
        {
            return new MasterScreenLayout(this, screen, propertyBag);
        }

        class MasterScreenLayout : ScreenLayout
        {
            public MasterScreenLayout(MasterLayoutManager layoutManager, Screen screen, PropertyBag propertyBag)
                : base(layoutManager, screen, propertyBag)
            {
            }

            /// <summary>
            /// This is the reference size ScaleFont measures the screen against. A screen whose
            /// Width and Height equal it keeps the average character metrics unchanged.
            /// </summary>
            public override Size DefaultScreenSize()
            {
                return new Size(746, 456);
            }

            public override ixrinia.Fields.Interfaces.Thickness Padding
            {
                get
                {
                    return new ixrinia.Fields.Interfaces.Thickness(LeftOffset, TopOffset);
                }
            }

            public int LeftOffset
            {
                get
                {
                    return 6;
                }
            }

            public int TopOffset
            {
                get
                {
                    return 6;
                }

            }

            /// <summary>
            /// The exposed width is the base width plus 12, which is twice the 6-pixel offset. The
            /// setter subtracts the same 12, so a set followed by a get round-trips: setting 758
            /// stores 746 in the base and reads back 758.
            /// </summary>
            public override int Width
            {
                get
                {
                    return base.Width + 12;
                }
                set
                {
                    base.Width = value - 12;
                }
            }

            /// <summary>
            /// Height adds and removes the same 12 pixels as Width.
            /// </summary>
            public override int Height
            {
                get
                {
                    return base.Height + 12;
                }
                set
                {
                    base.Height = value - 12;
                }
            }

            /// <summary>
            /// Returns logFont with lfWidth and lfHeight scaled by this screen's size relative to
            /// DefaultScreenSize. lfHeight is stored as a negative value, which GDI reads as a
            /// character height rather than a cell height.
            /// </summary>
            public override Win32Pinvoke.LOGFONT ScaleFont(FieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight)
            {
                int width = this.Width;
                int height = this.Height;
                Size defaultScreenSize = DefaultScreenSize();
                int defaultWidth = defaultScreenSize.Width;
                int defaultHeight = defaultScreenSize.Height;

                // A screen with no positive size yet is treated as the default size, so the
                // metrics come out unscaled.
                if (width <= 0 || height <= 0)
                {
                    width = defaultWidth;
                    height = defaultHeight;
                }

                // When the screen is smaller than the default in either direction, 4 is added
                // before scaling and subtracted after. At half size (373 by 228), an average width
                // of 8 gives 12*373/746-4 = 2, and a height of 16 gives 20*228/456-4 = 6, so
                // lfHeight is -6. Max(1, ...) keeps both results at least 1.
                int charAdd = width < defaultWidth || height < defaultHeight ? 4 : 0;
                logFont.lfWidth = Math.Max(1, Win32Pinvoke.MulDiv(avgCharWidth + charAdd, width, defaultWidth != 0 ? defaultWidth : 1) - charAdd);
                logFont.lfHeight = -Math.Max(1, Win32Pinvoke.MulDiv(avgCharHeight + charAdd, height, defaultHeight != 0 ? defaultHeight : 1) - charAdd);

                // If the scaled font is taller or wider than the screen, the metrics are
                // recomputed against this.Width and this.Height. For a screen with a positive
                // size, that multiplies and divides by the same value and returns the average
                // metrics. Those are then scaled by ScalingPercentage, so a width of 8 at 150
                // becomes 12.
                if (Math.Abs(logFont.lfHeight) > height
                    || Math.Abs(logFont.lfWidth) > width)
                {
                    defaultWidth = Math.Max(1, this.Width);
                    defaultHeight = Math.Max(1, this.Height);
                    logFont.lfWidth = Math.Max(1, Win32Pinvoke.MulDiv(avgCharWidth + charAdd, width, defaultWidth) - charAdd);
                    logFont.lfHeight = -Math.Max(1, Win32Pinvoke.MulDiv(avgCharHeight + charAdd, height, defaultHeight) - charAdd);

                    int scalingPercentage = Settings.Display.ScalingPercentage;
                    int lfWidth = Math.Abs(logFont.lfWidth * scalingPercentage / 100);
                    int lfHeight = Math.Abs(logFont.lfHeight * scalingPercentage / 100);

                    logFont.lfWidth = Math.Max(1, lfWidth);
                    logFont.lfHeight = -Math.Max(1, lfHeight);
                }

                return logFont;
            }
        }

        public override FieldLayout CreateFieldLayout(Field field, Func<PropertyBag> propertyBagCallback)
        {
            return new MasterFieldLayout(this, this.ScreenLayout as MasterScreenLayout, field, propertyBagCallback);
        }

        class MasterFieldLayout : FixedFieldLayoutBase
        {
            public MasterFieldLayout(MasterLayoutManager layoutManager, MasterScreenLayout screenLayout, Field field, Func<PropertyBag> propertyBagCallback) : base(layoutManager, screenLayout, field, propertyBagCallback)
            {
            }

            /// <summary>
            /// The font is created lazily: the first read with no handle calls CreateFont(true),
            /// then returns m_Font. The setter disposes any handle it replaces, so a replaced
            /// handle must not be used again.
            /// </summary>
            public override FontHandle Font
            {
                get
                {
                    if (m_Font == null)
                    {
                        CreateFont(true);
                    }
                    return m_Font;
                }
                protected set
                {
                    if (m_Font != null)
                        m_Font.Dispose();
                    m_Font = value;
                }
            }
        }
    }
}
