using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ixrinia.IDE
{
    /// <summary>
    /// The control of one GraphLink (its DataContext) between two node controls. It sits at the
    /// canvas origin and draws the link in canvas coordinates from the node rectangles the graph's
    /// arrange pass has set; Arrange() is called after that pass. A tree link runs from the right
    /// side of Node1 to the left side of Node2; an Ancestor link (back to an earlier screen) bends
    /// below the nodes, in the room the graph reserves for it. Hidden links and links to a node
    /// that is not shown are collapsed.
    /// </summary>
    public class GraphLinkControl : Control
    {
        public static readonly DependencyProperty LinkTypeProperty = DependencyProperty.Register(
            nameof(LinkType), typeof(LinkTypes), typeof(GraphLinkControl),
            new FrameworkPropertyMetadata(LinkTypes.Hidden, FrameworkPropertyMetadataOptions.AffectsRender, OnLinkTypeChanged));

        private const double ArrowSize = 6.0;
        private Point m_Start;
        private Point m_End;

        public GraphLinkControl()
        {
            IsHitTestVisible = false;
            // Shown once the graph has arranged it between two shown nodes.
            Visibility = Visibility.Collapsed;
            DataContextChanged += OnDataContextChanged;
        }

        public LinkTypes LinkType
        {
            get { return (LinkTypes)GetValue(LinkTypeProperty); }
            set { SetValue(LinkTypeProperty, value); }
        }

        public GraphNodeControl Node1 { get; set; }

        public GraphNodeControl Node2 { get; set; }

        /// <summary>
        /// Takes the end points from the node rectangles and redraws.
        /// </summary>
        public void Arrange()
        {
            UpdateVisibility();
            if (Node1 == null || Node2 == null)
                return;
            Rect r1 = Node1.Rect;
            Rect r2 = Node2.Rect;
            if (LinkType == LinkTypes.Ancestor || r2.Left < r1.Right)
            {
                m_Start = new Point(r1.Left + r1.Width / 2, r1.Bottom);
                m_End = new Point(r2.Left + r2.Width / 2, r2.Bottom);
            }
            else
            {
                m_Start = new Point(r1.Right, r1.Top + r1.Height / 2);
                m_End = new Point(r2.Left, r2.Top + r2.Height / 2);
            }
            InvalidateVisual();
        }

        internal void UpdateVisibility()
        {
            bool visible = LinkType != LinkTypes.Hidden && Node1 != null && Node2 != null && Node1.IsViewable && Node2.IsViewable;
            Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Visibility != Visibility.Visible)
                return;
            var pen = new Pen(GetBrush(), LinkType == LinkTypes.Forwards ? 1.5 : 1.0);
            if (LinkType == LinkTypes.Other || LinkType == LinkTypes.Sibling)
                pen.DashStyle = DashStyles.Dash;
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(m_Start, false, false);
                if (m_Start.Y == m_End.Y && m_Start.X < m_End.X)
                {
                    context.LineTo(m_End, true, false);
                }
                else if (m_Start.X < m_End.X && LinkType != LinkTypes.Ancestor)
                {
                    double middle = (m_Start.X + m_End.X) / 2;
                    context.BezierTo(new Point(middle, m_Start.Y), new Point(middle, m_End.Y), m_End, true, false);
                }
                else
                {
                    // Ancestor and backward links bend below both nodes.
                    double bottom = Math.Max(m_Start.Y, m_End.Y) + 30.0;
                    context.BezierTo(new Point(m_Start.X, bottom), new Point(m_End.X, bottom), m_End, true, false);
                }
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, pen, geometry);
            DrawArrow(drawingContext, pen);
        }

        private void DrawArrow(DrawingContext drawingContext, Pen pen)
        {
            // The arrow head points along the last part of the link: right for a link into a
            // node's left side, up for a link into a node's bottom.
            Vector direction = m_Start.X < m_End.X && m_Start.Y <= m_End.Y + 0.5 && LinkType != LinkTypes.Ancestor ? new Vector(1, 0) : new Vector(0, -1);
            Vector normal = new Vector(-direction.Y, direction.X);
            Point back = m_End - direction * ArrowSize;
            drawingContext.DrawLine(pen, m_End, back + normal * (ArrowSize / 2));
            drawingContext.DrawLine(pen, m_End, back - normal * (ArrowSize / 2));
            if (LinkType == LinkTypes.BothWays)
            {
                Point start = m_Start + direction * ArrowSize;
                drawingContext.DrawLine(pen, m_Start, start + normal * (ArrowSize / 2));
                drawingContext.DrawLine(pen, m_Start, start - normal * (ArrowSize / 2));
            }
        }

        private Brush GetBrush()
        {
            switch (LinkType)
            {
                case LinkTypes.Backwards:
                case LinkTypes.Ancestor:
                    return Brushes.SteelBlue;
                case LinkTypes.BothWays:
                    return Brushes.DarkGreen;
                case LinkTypes.Sibling:
                case LinkTypes.Other:
                    return Brushes.Gray;
                default:
                    return Brushes.Black;
            }
        }

        private static void OnLinkTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((GraphLinkControl)sender).UpdateVisibility();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is GraphLink oldLink)
                oldLink.PropertyChanged -= OnLinkPropertyChanged;
            if (e.NewValue is GraphLink newLink)
                newLink.PropertyChanged += OnLinkPropertyChanged;
        }

        private void OnLinkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LinkType")
            {
                LinkType = ((GraphLink)sender).LinkType;
                Arrange();
            }
        }
    }
}
