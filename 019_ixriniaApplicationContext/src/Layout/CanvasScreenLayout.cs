/*
 * Turns the grid positions of a screen's fields into pixel rectangles. Each column is 10 pixels
 * wide and each row is 20 pixels high. ApplyLayout writes the results as defaults into each
 * field's CanvasFieldLayout, which CreateFieldLayout creates. The screen's own position and size
 * are kept in its property bag. Width and Height fall back to the grid area plus padding.
 */
using System.Drawing;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext.Layout
{
    /// <inheritdoc cref="IScreenLayout" />
    /// <inheritdoc cref="IFixedLayout" />
    public class CanvasScreenLayout : IScreenLayout, IFixedLayout
    {
        /// <summary>
        /// These are the pixel sizes of one grid row and one grid column. RowMargin is subtracted
        /// when a field spans several rows.
        /// </summary>
        private const int RowMargin = 3;
        private const int RowHeight = 20;
        private const int ColumnWidth = 10;

        private const ushort LeftKey = 101;
        private const ushort TopKey = 102;
        private const ushort WidthKey = 103;
        private const ushort HeightKey = 104;
        
        private Screen Screen { get; }
        private PropertyBag PropertyBag { get; }

        /// <inheritdoc />
        public Thickness Padding { get; } = new Thickness(12, 12);

        public CanvasScreenLayout(Screen screen, PropertyBag propertyBag)
        {
            Screen = screen;
            PropertyBag = propertyBag;
        }

        public int Left
        {
            get => PropertyBag.Get(LeftKey, 0);
            set => PropertyBag.Set(LeftKey, value);
        }

        public int Top
        {
            get => PropertyBag.Get(TopKey, 0);
            set => PropertyBag.Set(TopKey, value);
        }

        public int Width
        {
            // When no width is stored, the default size is computed again on each read from the
            // screen's current PsCols and Padding.
            get => PropertyBag.Get(WidthKey, DefaultScreenSize().Width);
            set => PropertyBag.Set(WidthKey, value);
        }

        public int Height
        {
            get => PropertyBag.Get(HeightKey, DefaultScreenSize().Height);
            set => PropertyBag.Set(HeightKey, value);
        }

        /// <inheritdoc />
        public bool MaintainAspectRatio { get; }

        /// <inheritdoc />
        public void ApplyLayout()
        {
            // Only fields whose IsAdded is false receive defaults.
            var visibleFields = Screen.Fields.Where(field => !field.IsAdded);
            foreach (Field field in visibleFields)
            {
                // This cast works only for layouts made by CreateFieldLayout below. Any other
                // IFieldLayout throws an InvalidCastException.
                CanvasFieldLayout layout = (CanvasFieldLayout) field.Layout;

                //assign the position where the element is
                int left = field.HostField.AlignColumn*ColumnWidth;
                // For AlignColumn 4, AlignRow 2, AlignWidth 8 and AlignHeight 1, the rectangle is
                // left 40, top 40, right 120 and bottom 60.
                int top = field.HostField.AlignRow*RowHeight;
                int right = left + field.HostField.AlignWidth*ColumnWidth;
                int bottom = top + field.HostField.AlignHeight*RowHeight;
                if (field.HostField.AlignHeight > 1)
                {
                    // For AlignHeight 5 this adds 5 - 3 = 2 pixels. For AlignHeight 2 it adds -1,
                    // which shrinks the bottom edge.
                    bottom += field.HostField.AlignHeight - RowMargin;
                }

                Rectangle bounds = Rectangle.FromLTRB(left, top, right, bottom);

                // Left and top are recorded before any clipping. Clipping only ever moves the
                // right and bottom edges.
                layout.LeftDefault = bounds.Left;
                layout.TopDefault = bounds.Top;

                // The right edge is clamped to the grid width. With PsCols 80, a field reaching
                // 900 is cut back to 800.
                if (bounds.Right > ScreenWidth)
                {
                    bounds = Rectangle.FromLTRB(left, top, ScreenWidth, bottom);
                }

                layout.WidthDefault = bounds.Width;

                // This rebuild uses the unclipped right edge. That has no effect on the result,
                // because the width was already stored above.
                if (bounds.Bottom > ScreenHeight)
                {
                    bounds = Rectangle.FromLTRB(left, top, right, ScreenHeight);
                }
                layout.HeightDefault = bounds.Height;
            }
        }

        /// <summary>
        /// The grid width in pixels, without padding, is what field bounds are clipped against.
        /// </summary>
        private int ScreenWidth => Screen.PsCols * ColumnWidth;

        private int ScreenHeight => Screen.PsRows * RowHeight;

        /// <summary>
        /// With PsCols 80 and PsRows 25, the grid area is 800 by 500, and the padding on each side
        /// is added to that.
        /// </summary>
        public Size DefaultScreenSize()
        {
            return new Size(ScreenWidth + Padding.Left + Padding.Right,
                ScreenHeight + Padding.Top + Padding.Bottom);

        }

        public void ResetLayout()
        {
        }

        public IFieldLayout CreateFieldLayout(
            IField field,
            GetPropertyBagDelegate propertyBagCallback,
            NotifyPropertyChangedDelegate notifyPropertyChanged)
        {
            // The new field layout only receives the two delegates. It has no position until
            // ApplyLayout sets its defaults.
            return new CanvasFieldLayout((Field) field, propertyBagCallback, notifyPropertyChanged);
        }

        public void ReleaseFieldLayout(IFieldLayout fieldLayout)
        {
        }

        public void VoidLayout()
        {
        }
    }
}
