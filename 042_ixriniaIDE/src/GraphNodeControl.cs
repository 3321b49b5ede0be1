using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixrinia.IDE
{
    /// <summary>
    /// The control of one GraphNode (its DataContext) in the ApplicationGraphControl. The graph
    /// control lays the node controls out as a tree: it keeps ParentNode, ChildNodes and Links, and
    /// measures TotalSize/ChildrenSize and places Location/Rect itself. A click selects the node, a
    /// double click opens it and Ctrl+click folds or unfolds its children; each raises its routed
    /// event for the graph control to handle.
    /// </summary>
    public class GraphNodeControl : Control
    {
        public static readonly RoutedEvent NodeExpandedEvent = EventManager.RegisterRoutedEvent(
            "NodeExpanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphNodeControl));

        public static readonly RoutedEvent NodeSelectedEvent = EventManager.RegisterRoutedEvent(
            "NodeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphNodeControl));

        public static readonly RoutedEvent NodeOpenedEvent = EventManager.RegisterRoutedEvent(
            "NodeOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GraphNodeControl));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(GraphNodeControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded), typeof(bool), typeof(GraphNodeControl), new FrameworkPropertyMetadata(true, OnIsExpandedChanged));

        static GraphNodeControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphNodeControl), new FrameworkPropertyMetadata(typeof(GraphNodeControl)));
        }

        public GraphNodeControl()
        {
            ChildNodes = new List<GraphNodeControl>();
            Links = new List<GraphLinkControl>();
            DataContextChanged += OnDataContextChanged;
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// False hides the children (and their subtrees) from the layout.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public GraphNodeControl ParentNode { get; set; }

        public List<GraphNodeControl> ChildNodes { get; private set; }

        public List<GraphLinkControl> Links { get; private set; }

        /// <summary>
        /// Shown and taking room in the layout: the hidden root and the nodes the view model leaves
        /// out are not.
        /// </summary>
        public bool IsViewable => Visibility == Visibility.Visible;

        public double Heat => (DataContext as GraphNode)?.Heat ?? 0.0;

        /// <summary>
        /// The font size the text is drawn with: up to twice the normal size for the hottest node
        /// when the graph sizes fonts by heat.
        /// </summary>
        public double HeatFontSize
        {
            get
            {
                var graph = FindGraph();
                return graph != null && graph.UseFontSizes ? FontSize * (1.0 + Heat) : FontSize;
            }
        }

        /// <summary>
        /// Size of this node and its whole subtree, set by the graph's measure pass.
        /// </summary>
        public Size TotalSize { get; set; }

        /// <summary>
        /// Size of the stack of child nodes, set by the graph's measure pass.
        /// </summary>
        public Size ChildrenSize { get; set; }

        /// <summary>
        /// Top left corner on the graph canvas, set by the graph's arrange pass.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// The node's own rectangle on the canvas; empty (zero sized) when it is not viewable.
        /// </summary>
        public Rect Rect { get; set; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2)
            {
                RaiseEvent(new RoutedEventArgs(NodeOpenedEvent, this));
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                IsExpanded = !IsExpanded;
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(NodeSelectedEvent, this));
            }
            e.Handled = true;
        }

        private static void OnIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var node = (GraphNodeControl)sender;
            node.SetChildrenVisibility(node.IsExpanded);
            node.RaiseEvent(new RoutedEventArgs(NodeExpandedEvent, node));
        }

        private void SetChildrenVisibility(bool expanded)
        {
            foreach (var child in ChildNodes)
            {
                child.UpdateVisibility(expanded);
                child.SetChildrenVisibility(expanded && child.IsExpanded);
            }
        }

        private void UpdateVisibility(bool parentExpanded)
        {
            var node = DataContext as GraphNode;
            Visibility = parentExpanded && (node == null || node.IsShown) ? Visibility.Visible : Visibility.Hidden;
            foreach (var link in Links)
                link.UpdateVisibility();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is GraphNode oldNode)
                oldNode.PropertyChanged -= OnNodePropertyChanged;
            if (e.NewValue is GraphNode newNode)
            {
                newNode.PropertyChanged += OnNodePropertyChanged;
                UpdateVisibility(ParentNode == null || ParentNode.IsExpanded);
            }
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsShown":
                    UpdateVisibility(ParentNode == null || ParentNode.IsExpanded);
                    InvalidateGraph();
                    break;
                case "Heat":
                case "Text":
                    InvalidateMeasure();
                    InvalidateGraph();
                    break;
            }
        }

        private void InvalidateGraph()
        {
            FindGraph()?.Relayout(false);
        }

        private ApplicationGraphControl FindGraph()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is ApplicationGraphControl))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as ApplicationGraphControl;
        }
    }
}
