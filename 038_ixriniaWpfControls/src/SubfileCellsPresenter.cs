/*
 * Lays out a row's cells on an even horizontal grid derived from the owner's viewport width,
 * setting each visible cell's width and left margin during measure.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    public class SubfileCellsPresenter : ItemsControl
    {
        static SubfileCellsPresenter()
        {
            // The presenter itself never takes keyboard focus; only its cells do.
            FocusableProperty.OverrideMetadata(typeof(SubfileCellsPresenter),
                new FrameworkPropertyMetadata(false));
        }
        
        /// <summary>
        /// Worked example: ViewportWidth 800 and SubfileWidth 79 give itemLength 10. A cell at
        /// column 5 with span 3 gets left 50 and width 30. Its margin is measured from where the
        /// previous sized cell ended (ofs), so if the previous cell ended at 20, the margin is 30.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var ofs = 0d;
            if (DataContext is DataGridRowViewModel row &&
                row.Owner.SubfileWidth != 0)
            {
                var itemLength = row.Owner.ViewportWidth / (row.Owner.SubfileWidth + 1);
                foreach (var item in Items)
                {
                    // Hidden cells, and items whose container has not been generated yet, are
                    // skipped and do not advance ofs.
                    if (item is DataGridCellViewModel cell && cell.Visible != Visibility.Visible) continue;

                    if (!(ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement element)) continue;

                    int start = Grid.GetColumn(element);
                    int span = Grid.GetColumnSpan(element);
                    var left = start * itemLength;
                    var width = span * itemLength;

                    // Ensure that an element does not overflow the width of the viewport.
                    if (left <= row.Owner.ViewportWidth)
                        width = System.Math.Min(width, row.Owner.ViewportWidth - left);

                    element.Margin = new Thickness(left - ofs, 0, 0, 0);
                    if (width >= 0)
                    {
                        element.Width = width;
                        ofs = left + width;
                    }
                }
            }

            return base.MeasureOverride(availableSize);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Work around a weird issue where the rendering is distorted after a window size update.
            InvalidateMeasureAndArrange();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void InvalidateMeasureAndArrange(DependencyObject container = null)
        {
            // Invalidates an optional container first, then this presenter's own measure and
            // arrange.
            if (container is UIElement uiElement)
            {
                uiElement.InvalidateMeasure();
                uiElement.InvalidateArrange();
            }

            InvalidateMeasure();
            InvalidateArrange();
        }
    }
}
