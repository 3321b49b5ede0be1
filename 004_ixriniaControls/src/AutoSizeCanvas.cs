using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Controls
{
    /// <summary>
    /// A Canvas that asks for the room its children take (up to their right and bottom edges),
    /// so a surrounding ScrollViewer or layout sees its real extent.
    /// </summary>
    public class AutoSizeCanvas : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);

            double width = 0, height = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null)
                    continue;

                double left = GetLeft(child);
                double top = GetTop(child);
                width = Math.Max(width, (double.IsNaN(left) ? 0 : left) + child.DesiredSize.Width);
                height = Math.Max(height, (double.IsNaN(top) ? 0 : top) + child.DesiredSize.Height);
            }
            return new Size(width, height);
        }
    }
}
