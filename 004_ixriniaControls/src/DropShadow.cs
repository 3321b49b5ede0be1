/*
 * Paints a soft shadow behind a decorator's child by drawing nine rectangles in OnRender: a solid
 * interior plus four edge strips and four corner squares that fade from the shadow Color to
 * transparent. The shadow width comes from the right and bottom margins, so some strips land in
 * margin space outside the element. GetLayoutClip leaves that space unclipped unless ClipToBounds
 * is set. Each render rebuilds every brush from the current Color before drawing.
 */
namespace ixrinia.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class DropShadow : Decorator
    {
        /// <summary>
        /// Rebuilt by CreateBrushes on each OnRender call and read only there.
        /// </summary>
        private SolidColorBrush m_BackgroundBrush;
        private LinearGradientBrush m_LeftBrush;
        private LinearGradientBrush m_RightBrush;
        private LinearGradientBrush m_TopBrush;
        private RadialGradientBrush m_TopLeftBrush;
        private RadialGradientBrush m_TopRightBrush;
        private LinearGradientBrush m_BottomBrush;
        private RadialGradientBrush m_BottomLeftBrush;
        private RadialGradientBrush m_BottomRightBrush;

        /// <summary>Color</summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
                "Color",
                typeof(Color),
                typeof(DropShadow),
                new UIPropertyMetadata(Color.FromArgb(128, 0, 0, 0)));
        /// <summary>Color</summary>
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

		/// <summary>
		/// Defaults Margin to (0,0,4,4), so layout reserves room at the right and bottom and
		/// OnRender gets a shadow size of 4.
		/// </summary>
		static DropShadow()
		{
            MarginProperty.OverrideMetadata(
                typeof(DropShadow),
                new FrameworkPropertyMetadata(new Thickness(0, 0, 4, 4)));
		}

        /// <summary>
        /// The edge and corner brushes share one stop list: full Color at 0, the same RGB at alpha
        /// 32 at 0.3, and transparent at 1. The shadow is therefore darkest next to the interior
        /// and fades outward.
        /// </summary>
        private void CreateBrushes()
        {
            Color innerColor = Color.FromArgb(32, this.Color.R, this.Color.G, this.Color.B);
            Color outerColor = Color.FromArgb(0, 0, 0, 0);
            GradientStopCollection stops =
                new GradientStopCollection(3)
                {
                    new GradientStop(this.Color, 0.0),
                    new GradientStop(innerColor, 0.3),
                    new GradientStop(outerColor, 1.0),
                };
            m_BackgroundBrush = new SolidColorBrush(this.Color);
            // Each linear brush starts on the strip side that touches the interior. For example,
            // the left strip runs from its right edge (1,0) to its left edge (0,0).
            m_LeftBrush = new LinearGradientBrush(stops, new Point(1.0, 0.0), new Point(0.0, 0.0));
            m_RightBrush = new LinearGradientBrush(stops, new Point(0.0, 0.0), new Point(1.0, 0.0));
            m_TopBrush = new LinearGradientBrush(stops, new Point(0.0, 1.0), new Point(0.0, 0.0));
            m_BottomBrush = new LinearGradientBrush(stops, new Point(0.0, 0.0), new Point(0.0, 1.0));
            // Each corner brush is centred on the corner that touches the interior. With radius 1
            // in relative units, the opposite corner lies about 1.41 away and gets the transparent
            // last stop.
            m_TopLeftBrush = new RadialGradientBrush(stops)
            {
                GradientOrigin = new Point(1.0, 1.0),
                Center = new Point(1.0, 1.0),
                RadiusX = 1.0,
                RadiusY = 1.0,
            };
            m_TopRightBrush = new RadialGradientBrush(stops)
            {
                GradientOrigin = new Point(0.0, 1.0),
                Center = new Point(0.0, 1.0),
                RadiusX = 1.0,
                RadiusY = 1.0,
            };
            m_BottomLeftBrush = new RadialGradientBrush(stops)
            {
                GradientOrigin = new Point(1.0, 0.0),
                Center = new Point(1.0, 0.0),
                RadiusX = 1.0,
                RadiusY = 1.0,
            };
            m_BottomRightBrush = new RadialGradientBrush(stops)
            {
                GradientOrigin = new Point(0.0, 0.0),
                Center = new Point(0.0, 0.0),
                RadiusX = 1.0,
                RadiusY = 1.0,
            };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The smaller of the right and bottom margins sets the strip width used on all four
            // sides.
            double shadowSize = Math.Min(this.Margin.Right, this.Margin.Bottom);
            // Nothing is drawn when there is no margin, or when the element is narrower or shorter
            // than two strips. For example, width 7 with size 4 is skipped because 7 < 8.
            if ((shadowSize <= 0.0) || (this.ActualWidth < shadowSize * 2.0) || (this.ActualHeight < shadowSize * 2.0))
            {
                return;
            }
            CreateBrushes();
            // The interior ends at the element's right and bottom edges, so the strips on those
            // sides fall in the margin. With width 100 and size 4, the interior spans X 4 to 100,
            // the left strip 0 to 4 and the right strip 100 to 104.
            Rect interiorRect = new Rect(shadowSize, shadowSize, this.ActualWidth - shadowSize, this.ActualHeight - shadowSize);
            // A positive left or top margin makes the interior fill that axis, which pushes the
            // left or top strip to negative coordinates outside the element.
            if (this.Margin.Left > 0.0)
            {
                interiorRect.X = 0.0;
                interiorRect.Width = this.ActualWidth;
            }            
            if (this.Margin.Top > 0.0)
            {
                interiorRect.Y = 0.0;
                interiorRect.Height = this.ActualHeight;
            }

            drawingContext.DrawRectangle(m_BackgroundBrush, null, interiorRect);

            // The corners and edges go clockwise from the top-left, and each is placed against an
            // edge of the interior rect so the nine pieces tile without gaps.
            Rect topLeftRect = new Rect(interiorRect.Left - shadowSize, interiorRect.Top - shadowSize, shadowSize, shadowSize);
            drawingContext.DrawRectangle(m_TopLeftBrush, null, topLeftRect);

            Rect topRect = new Rect(interiorRect.Left, interiorRect.Top - shadowSize, interiorRect.Width, shadowSize);
            drawingContext.DrawRectangle(m_TopBrush, null, topRect);

            Rect topRightRect = new Rect(interiorRect.Right, interiorRect.Top - shadowSize, shadowSize, shadowSize);
            drawingContext.DrawRectangle(m_TopRightBrush, null, topRightRect);

            Rect rightRect = new Rect(interiorRect.Right, interiorRect.Top, shadowSize, interiorRect.Height);
            drawingContext.DrawRectangle(m_RightBrush, null, rightRect);

            Rect bottomRightRect = new Rect(interiorRect.Right, interiorRect.Bottom, shadowSize, shadowSize);
            drawingContext.DrawRectangle(m_BottomRightBrush, null, bottomRightRect);

            Rect bottomRect = new Rect(interiorRect.Left, interiorRect.Bottom, interiorRect.Width, shadowSize);
            drawingContext.DrawRectangle(m_BottomBrush, null, bottomRect);

            Rect bottomLeftRect = new Rect(interiorRect.Left - shadowSize, interiorRect.Bottom, shadowSize, shadowSize);
            drawingContext.DrawRectangle(m_BottomLeftBrush, null, bottomLeftRect);

            Rect leftRect = new Rect(interiorRect.Left - shadowSize, interiorRect.Top, shadowSize, interiorRect.Height);
            drawingContext.DrawRectangle(m_LeftBrush, null, leftRect);
        }

        /// <summary>
        /// Returning null removes the layout clip, so strips drawn past the render size into the
        /// margin stay visible. Setting ClipToBounds restores the base clip.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (!this.ClipToBounds)
            {
                return null;
            }
            return base.GetLayoutClip(layoutSlotSize);
        }
    }
}
