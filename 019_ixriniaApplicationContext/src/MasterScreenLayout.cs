/*
 * Lays out a screen of a fixed default size with a 6-pixel border on every side, creating each
 * field layout and applying it at once. Width and Height add both borders to the base size on read
 * and strip them on set, so the base holds the inner area. ScaleFont sizes a font from average
 * character metrics in proportion to the inner size against the stored default size.
 */
namespace ixrinia.ApplicationContext
{
    using ixrinia.Fields.Interfaces;
    using ixrinia.Utilities;
    using System;
    using System.Drawing;

    public class MasterScreenLayout : FixedScreenLayoutBase<MasterFieldLayout>
    {
        protected override void InitialiseFieldLayout(MasterFieldLayout fieldLayout, Field field, GetPropertyBagDelegate propertyBagCallback, NotifyPropertyChangedDelegate notifyPropertyChanged)
        {
            // Create is called before ApplyLayout so the layout is bound to the field before it is
            // sized.
            fieldLayout.Create(this, field, propertyBagCallback, notifyPropertyChanged);
            fieldLayout.ApplyLayout();
        }

        public override Size DefaultScreenSize()
        {
            return new Size(746, 456);
        }

        public override Thickness Padding
        {
            get { return new Thickness(LeftOffset, TopOffset); }
        }

        private int LeftOffset
        {
            get { return 6; }
        }

        private int TopOffset
        {
            get { return 6; }
        }

        public override int Width
        {
            get { return base.Width + (LeftOffset * 2); }
            // Example: setting 100 stores 88 in the base, and reading back gives 100 again.
            set { base.Width = (value - (LeftOffset * 2)); }
        }

        public override int Height
        {
            get { return base.Height + (TopOffset * 2); }
            set { base.Height = (value - (TopOffset * 2)); }
        }

        public override Win32Pinvoke.LOGFONT ScaleFont(IFieldLayout field, Win32Pinvoke.LOGFONT logFont, int avgCharWidth, int avgCharHeight)
        {
            var width = base.Width;
            var height = base.Height;
            var itemDefaultScreenSize = DefaultScreenSize();
            var defaultWidth = itemDefaultScreenSize.Width;
            var defaultHeight = itemDefaultScreenSize.Height;

            defaultWidth = GetStoredWidth(defaultWidth);
            defaultHeight = GetStoredHeight(defaultHeight);

            // A zero or negative inner size falls back to the stored default, so the ratio is one
            // and the average metrics pass through unchanged.
            if (width <= 0 || height <= 0)
            {
                width = defaultWidth;
                height = defaultHeight;
            }

            var antiAliasAdjust = (width < defaultWidth || height < defaultHeight) ? 4 : 0; // have this here to "compress" the dot matrix affect on windows xp

            // MulDiv scales the metric by width over the stored default, with the adjust added
            // before and taken off after, clamped to at least 1. Example: average width 8, width
            // 373, stored default 746, adjust 4: MulDiv(12, 373, 746) is 6, minus 4 gives 2.
            logFont.lfWidth = Math.Max(1, Win32Pinvoke.MulDiv(avgCharWidth + antiAliasAdjust, width, defaultWidth != 0 ? defaultWidth : 1) - antiAliasAdjust);
            // The height is negated, which in a LOGFONT asks for a character height rather than a
            // cell height.
            logFont.lfHeight = -Math.Max(1, Win32Pinvoke.MulDiv(avgCharHeight + antiAliasAdjust, height, defaultHeight != 0 ? defaultHeight : 1) - antiAliasAdjust);

            // safeguard to prevent LOGFONT.lfHeight being greater than the size of the module
            if (Math.Abs(logFont.lfHeight) > height || Math.Abs(logFont.lfWidth) > width)
            {
                // this is not usually required
                defaultWidth = Math.Max(1, Width);
                // This branch divides by the padded Width and Height instead of the stored
                // default, then applies the display scaling percentage.
                defaultHeight = Math.Max(1, Height);

                logFont.lfWidth = Math.Max(1, Win32Pinvoke.MulDiv(avgCharWidth + antiAliasAdjust, width, defaultWidth) - antiAliasAdjust);
                logFont.lfHeight = -Math.Max(1, Win32Pinvoke.MulDiv(avgCharHeight + antiAliasAdjust, height, defaultHeight) - antiAliasAdjust);

                var scalingPercentage = Settings.Display.ScalingPercentage;

                // Example: a width of 5 at 150 percent gives 7 after integer division; Abs drops
                // the negative height sign before the clamp and re-negation.
                var lfWidth = Math.Abs((logFont.lfWidth * scalingPercentage) / 100);
                var lfHeight = Math.Abs((logFont.lfHeight * scalingPercentage) / 100);

                logFont.lfWidth = Math.Max(1, lfWidth);
                logFont.lfHeight = -Math.Max(1, lfHeight);
            }

            return logFont;
        }
    }
}
