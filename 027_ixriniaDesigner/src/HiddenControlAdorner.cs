using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
    /// <summary>
    /// An Adorner that draws a hatched rectangle.
    /// </summary>
    public class HiddenControlAdorner : Adorner
    {
        #region Private Fields...

        /// <summary>
        /// Private backing field
        /// </summary>
        private UIElement m_ElementWithVisibilityBinding;
        /// <summary>
        /// Private backing field
        /// </summary>
        private BindingBase m_OldVisibilityBinding;
        /// <summary>
        /// Private backing field
        /// </summary>
        private UIElement m_ElementWithOpacityBinding;
        /// <summary>
        /// Private backing field
        /// </summary>
        private BindingBase m_OldOpacityBinding;

        #endregion
        #region Private Static Properties...

        /// <summary>
        /// Private static backing field
        /// </summary>
        private static SolidColorBrush s_LineBrush;

        /// <summary>
        /// Brush used for the hatch lines and the border
        /// </summary>
        private static SolidColorBrush LineBrush => s_LineBrush ?? (s_LineBrush = new SolidColorBrush(Color.FromArgb(64, 128, 128, 128)));

        /// <summary>
        /// Private static backing field
        /// </summary>
        private static VisualBrush s_HatchBrush;

        /// <summary>
        /// Tiled brush that fills the rectangle with a diagonal cross hatch
        /// </summary>
        private static VisualBrush HatchBrush
        {
            get
            {
                // The hatch brush is built once and shared by every instance.
                if (s_HatchBrush == null)
                {
                    // Create a custom hatching brush

                    Canvas visual = new Canvas();

                    Path path = new Path()
                    {
                        // Draw a forward-diagonal line
                        Data = Geometry.Parse("M 0 0 L 8 8"),
                        Stroke = LineBrush,
                        StrokeThickness = 1
                    };

                    visual.Children.Add(path);

                    path = new Path()
                    {
                        // Draw a backward-diagonal line
                        Data = Geometry.Parse("M 0 8 L 8 0"),
                        Stroke = LineBrush,
                        StrokeThickness = 1
                    };

                    visual.Children.Add(path);

                    // Create the brush
                    s_HatchBrush = new VisualBrush()
                    {
                        TileMode = TileMode.Tile,
                        Viewport = new Rect(0, 0, 8, 8),
                        ViewportUnits = BrushMappingMode.Absolute,
                        Viewbox = new Rect(0, 0, 8, 8),
                        ViewboxUnits = BrushMappingMode.Absolute,
                        Visual = visual
                    };
                }

                return s_HatchBrush;
            }
        }

        #endregion
        #region Construction...

        /// <summary>
        /// Creates a new HiddenControlAdorner
        /// </summary>
        public HiddenControlAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The adorner ignores hit testing so clicks reach the hidden control below it.
            IsHitTestVisible = false;

            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            // Aliased edges and device-pixel snapping keep the one-pixel hatch lines sharp.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        #endregion
        #region Overrides...

        #region Render...

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draw the hatched rectangle
            FrameworkElement element = AdornedElement as FrameworkElement;
            if (element != null)
            {
                Rect rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
                Pen borderPen = new Pen(LineBrush, 1);
                drawingContext.DrawRectangle(HatchBrush, borderPen, rect);
            }
        }

        private void GetActualAdornerBindingBase(DependencyProperty property, out UIElement actualAdornerElement, out BindingBase binding)
        {
            actualAdornerElement = AdornedElement;
            binding = null;

            // Walks down first visual children until an element with a binding on the property is
            // found; ends with null if none has one.
            do
            {
                binding = BindingOperations.GetBindingBase(actualAdornerElement, property);
                if (binding != null) break;
                actualAdornerElement = VisualHelper.FindVisualChild<UIElement>(actualAdornerElement);
            }
            while (actualAdornerElement != null);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // A null old parent means the adorner has just been added: the bound element is forced
            // visible and dimmed so the hidden control shows in the designer.
            if (oldParent == null)
            {
                // Find the actual UIElement in the visual tree that has VisibilityBinding  
                GetActualAdornerBindingBase(UIElement.VisibilityProperty, out m_ElementWithVisibilityBinding, out m_OldVisibilityBinding);
                GetActualAdornerBindingBase(UIElement.OpacityProperty, out m_ElementWithOpacityBinding, out m_OldOpacityBinding);

                // We don't want the visibility to be affected by the property.  The binding is removed in the OnVisualParentChanged overload. 
                if (m_ElementWithVisibilityBinding != null)
                {
                    // Assigning a local value here replaces the binding, which is why the binding
                    // is kept and reapplied when the adorner leaves.
                    m_ElementWithVisibilityBinding.Visibility = Visibility.Visible;
                }

                if (m_ElementWithOpacityBinding != null)
                {
                    // We keep the same opacity so it looks the same in design mode
                    m_ElementWithOpacityBinding.Opacity = .4;
                }
            }
            else
            {
                // restore the binding
                if (m_ElementWithVisibilityBinding != null && m_OldVisibilityBinding != null)
                {
                    // On removal the saved bindings are reattached, so the bound values take over
                    // again.
                    BindingOperations.SetBinding(m_ElementWithVisibilityBinding, UIElement.VisibilityProperty, m_OldVisibilityBinding);
                }

                if (m_ElementWithOpacityBinding != null && m_OldOpacityBinding != null)
                {
                    BindingOperations.SetBinding(m_ElementWithOpacityBinding, UIElement.OpacityProperty, m_OldOpacityBinding);
                }
            }

            base.OnVisualParentChanged(oldParent);
        }

        #endregion
        #endregion

    }
}
