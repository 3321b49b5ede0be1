/*
 * Shows a scaled-down live copy of the graph control's canvas with a rectangle marking the visible
 * part of its scroll viewer, and lets the user drag on it to scroll the graph. The Graph property
 * has to be set by the time Loaded fires, which builds the brush and subscribes to ScrollChanged;
 * each scroll change then resizes the copy and the viewport rectangle, while the three mouse
 * handlers share the drag fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ixrinia.IDE
{
    public partial class ApplicationGraphMiniMap : UserControl
    {
        public static readonly DependencyProperty GraphProperty =
            DependencyProperty.Register("Graph", typeof(ApplicationGraphControl), typeof(ApplicationGraphMiniMap),
                new FrameworkPropertyMetadata
                {                 
                    Inherits = false
                });

        public ApplicationGraphControl Graph
        {
            get { return (ApplicationGraphControl)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        /// <summary>
        /// Set only while the mouse is captured; the two points hold the mouse position and scroll
        /// offsets at the press, and moves are applied relative to them.
        /// </summary>
        private bool m_Dragging;
        private Point m_DragMousePoint;
        private Point m_DragScrollPoint;

        public ApplicationGraphMiniMap()
        {
            this.InitializeComponent();

            this.Loaded += OnLoaded;
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.MouseMove += OnMouseMove;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The brush paints the live canvas, so the copy follows the graph without being
            // redrawn here; top-left alignment keeps its origin on the canvas origin.
            VisualBrush brush = new VisualBrush 
            { 
                Visual = Graph.Canvas, 
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };
            mirror.Fill = brush;
            Graph.ScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scroller = sender as ScrollViewer;
            if (scroller != null)
            {
                // Example: an extent of 4000 by 2000 on a 200-wide map gives aspect 2, a 200 by
                // 100 grid and factor 0.05; a horizontal offset of 1000 then puts the viewport
                // rectangle 50 from the left.
                double aspectRatio = scroller.ExtentWidth / scroller.ExtentHeight;
                innerGrid.Height = this.ActualWidth / aspectRatio;
                innerGrid.Width = innerGrid.Height * aspectRatio;
                double factor = Math.Min(
                    innerGrid.Width / scroller.ExtentWidth,
                    innerGrid.Height / scroller.ExtentHeight);

                // draw the mirror rect
                Rect mirrorRect = new Rect(
                    factor * (scroller.ExtentWidth / 2 - Graph.Canvas.ActualWidth / 2),
                    factor * (scroller.ExtentHeight / 2 - Graph.Canvas.ActualHeight / 2),
                    factor * Graph.Canvas.ActualWidth,
                    factor * Graph.Canvas.ActualHeight);
                // Only the rectangle's size is applied to the mirror.
                mirror.Width = mirrorRect.Width;
                mirror.Height = mirrorRect.Height;

                // draw the selection rect
                Rect selRect = new Rect(
                    factor * scroller.HorizontalOffset,
                    factor * scroller.VerticalOffset,
                    factor * scroller.ViewportWidth,
                    factor * scroller.ViewportHeight);
                // Margins are truncated to whole pixels.
                selection.Margin = new Thickness((int)selRect.Left, (int)selRect.Top, 0, 0);
                selection.Width = selRect.Width;
                selection.Height = selRect.Height;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and button-up events arriving while the pointer is outside the
            // map.
            if (CaptureMouse())
            {
                m_Dragging = true;
                m_DragMousePoint = e.GetPosition(this);
                m_DragScrollPoint = new Point(Graph.ScrollViewer.HorizontalOffset, Graph.ScrollViewer.VerticalOffset);
            }
            else
            {
                m_Dragging = false;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_Dragging)
            {
                m_Dragging = false;
                // Capture is released only when a drag actually started.
                ReleaseMouseCapture();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_Dragging)
            {
                Point currentPoint = e.GetPosition(this);
                Vector delta = currentPoint - m_DragMousePoint;
                double factor = Math.Min(
                    this.ActualWidth / Graph.ScrollViewer.ExtentWidth,
                    this.ActualHeight / Graph.ScrollViewer.ExtentHeight);
                // Dividing by the scale turns map pixels into graph pixels: with factor 0.05 a
                // 10-pixel drag scrolls 200.
                Graph.ScrollViewer.ScrollToHorizontalOffset(m_DragScrollPoint.X + delta.X / factor);
                Graph.ScrollViewer.ScrollToVerticalOffset(m_DragScrollPoint.Y + delta.Y / factor);
            }
        }
    }
}
