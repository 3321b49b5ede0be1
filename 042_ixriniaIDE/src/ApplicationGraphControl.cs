/*
 * Shows an application model graph as a left-to-right tree of node controls on a canvas, with link
 * controls between them, an optional heat-map blur layer, drag-to-pan scrolling and animated
 * centering on the selected node. The view model's Nodes and Links collections are mirrored into
 * control trees kept in two dictionaries, and every change ends in a call to Relayout. Layout has
 * two recursive passes: MeasureAll computes each node's subtree size from the leaves up, then
 * ArrangeAll places nodes from the root down using those sizes and then draws links and the heat
 * map. Relayout either runs both passes at once and jumps to the selection, or invalidates layout
 * and lets ArrangeOverride schedule an animated recenter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;
using System.IO;

using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
    /// <summary>
    /// This is a view for an application model graph.  It uses the GraphNodeControl class for
    /// each node in the model, and the GraphLinkControl class for each connection between nodes
    /// in the model.
    /// </summary>
    public class ApplicationGraphControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// Hidden control for the view model's root node; every top-level node control hangs under
        /// it, and FindNodeControl returns it for a null node.
        /// </summary>
        public GraphNodeControl RootNode { get; private set; }
        public ScrollViewer ScrollViewer { get; private set; }
        public Grid ScrollGrid { get; private set; }
        public Canvas Canvas { get; private set; }
        public Image HeatMap { get; private set; }
        /// <summary>
        /// Canvas coordinate of the top-left corner of the heat-map drawing, used as the image
        /// margin.
        /// </summary>
        public Point HeatMapOffset { get; private set; }
        public FieldUsageView FieldUsageView { get; private set; }

        private TextBox EditTextBox { get; set; }
        public Storyboard Storyboard { get; set; }

        /// <summary>
        /// Set by a deferred Relayout and consumed by ArrangeOverride, which then schedules one
        /// animated recenter.
        /// </summary>
        private bool RecenterRequired { get; set; }
        /// <summary>
        /// One-shot flag, set when UserRoot changes, that makes the next selection change scroll
        /// with zero duration instead of animating.
        /// </summary>
        private bool RecenterImmediately { get; set; }
        private bool IsGrabbing { get; set; }
        /// <summary>
        /// Mouse position, relative to this control, at which the current drag began.
        /// </summary>
        private Point GrabStartPoint { get; set; }
        /// <summary>
        /// Scroll offsets at the start of the drag; OnMouseMove adds the mouse movement to these.
        /// </summary>
        private Point GrabScrollPoint { get; set; }

        /// <summary>
        /// Static, so the cursors are loaded once in the constructor and shared by every instance.
        /// </summary>
        private static System.Windows.Input.Cursor GrabCursor { get; set; }
        private static System.Windows.Input.Cursor GrabbingCursor { get; set; }

        /// <summary>
        /// Two-way bindable selected node control. Changes go through
        /// OnSelectedNodePropertyChanged, which keeps the IsSelected flags and the view model's
        /// selection in step.
        /// </summary>
        public GraphNodeControl SelectedNode
        {
            get { return (GraphNodeControl)GetValue(SelectedNodeProperty); }
            set { SetValue(SelectedNodeProperty, value); }
        }
        public static readonly DependencyProperty SelectedNodeProperty = DependencyProperty.Register(nameof(SelectedNode), typeof(GraphNodeControl), typeof(ApplicationGraphControl), 
        new FrameworkPropertyMetadata(default(GraphNodeControl), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedNodePropertyChanged));
        
        /// <summary>
        /// Clears IsSelected on the old node, then sets it on the new one, pushes the new node's
        /// GraphNode into the view model and scrolls it to the centre. Setting null only deselects
        /// the old node and leaves the scroll position alone. RecenterImmediately is reset after
        /// use, so it affects a single selection only.
        /// </summary>
        private static void OnSelectedNodePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this == null)
                return;
            GraphNodeControl oldNode = e.OldValue as GraphNodeControl;
            if (oldNode != null) oldNode.IsSelected = false;
            GraphNodeControl newNode = e.NewValue as GraphNodeControl;
            if (newNode != null)
            {
                newNode.IsSelected = true;
                ApplicationGraphViewModel viewModel = _this.DataContext as ApplicationGraphViewModel;
                if (viewModel != null)
                {
                    viewModel.SelectedNode = (GraphNode)newNode.DataContext;
                }
                _this.ScrollToCenter(_this.RecenterImmediately ? 0 : AnimationDuration);
                _this.RecenterImmediately = false;
            }
        }
        /// <summary>
        /// Zoom factor for the canvas. Layout sizes stay unscaled: MeasureAll multiplies them by
        /// this value for Canvas.Width and Height, and ScrollToCenter multiplies node centres by
        /// it. For example, a graph 400 wide at scale 2 gives a canvas 800 wide.
        /// </summary>
        public double ScaleFactor
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }
        public static readonly DependencyProperty ScaleFactorProperty = DependencyProperty.Register(nameof(ScaleFactor), typeof(double), typeof(ApplicationGraphControl), 
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, ScaleFactorPropertyChanged));

        /// <summary>
        /// Applies the new LayoutTransform first, so the immediate layout passes that follow
        /// measure and scroll with the new scale. The measure, arrange and recenter pass then runs
        /// twice in a row.
        /// </summary>
        private static void ScaleFactorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.SetScaleTransform();
                _this.Relayout(true);
                _this.Relayout(true);
            }
        }

        public double HeatLevel
        {
            get { return (double)GetValue(HeatLevelProperty); }
            set { SetValue(HeatLevelProperty, value); }
        }
        public static readonly DependencyProperty HeatLevelProperty = DependencyProperty.Register(nameof(HeatLevel), typeof(double), typeof(ApplicationGraphControl), 
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, HeatLevelPropertyChanged));

        /// <summary>
        /// Any change runs a full immediate layout pass and jumps to the selection without
        /// animation.
        /// </summary>
        private static void HeatLevelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.Relayout(true);
            }
        }

        public ApplicationGraphViewModel.HeatTypes HeatType
        {
            get { return (ApplicationGraphViewModel.HeatTypes)GetValue(HeatTypeProperty); }
            set { SetValue(HeatTypeProperty, value); }
        }
        public static readonly DependencyProperty HeatTypeProperty = DependencyProperty.Register(nameof(HeatType), typeof(ApplicationGraphViewModel.HeatTypes), typeof(ApplicationGraphControl), 
        new FrameworkPropertyMetadata(ApplicationGraphViewModel.HeatTypes.ByVisits, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, HeatTypePropertyChanged));

        /// <summary>
        /// Like HeatLevel, a change forces an immediate relayout and an unanimated recenter.
        /// </summary>
        private static void HeatTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.Relayout(true);
            }
        }

        public string UserRoot
        {
            get { return (string)GetValue(UserRootProperty); }
            set { SetValue(UserRootProperty, value); }
        }
        public static readonly DependencyProperty UserRootProperty = DependencyProperty.Register(nameof(UserRoot), typeof(string), typeof(ApplicationGraphControl), 
        new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, UserRootPropertyChanged));

        /// <summary>
        /// Defers the relayout to the next layout pass and arms RecenterImmediately, so the next
        /// selection change jumps instead of animating.
        /// </summary>
        private static void UserRootPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.Relayout(false);
                _this.RecenterImmediately = true;
            }
        }

        /// <summary>
        /// Animation target for horizontal scrolling. ScrollViewer offsets are read-only and cannot
        /// be animated, so ScrollToCenter animates this property and the callback forwards each
        /// value to ScrollToHorizontalOffset.
        /// </summary>
        public double HorizontalScrollOffset
        {
            get { return (double)GetValue(HorizontalScrollOffsetProperty); }
            set { SetValue(HorizontalScrollOffsetProperty, value); }
        }
        public static readonly DependencyProperty HorizontalScrollOffsetProperty = DependencyProperty.Register(nameof(HorizontalScrollOffset), typeof(double), typeof(ApplicationGraphControl), new FrameworkPropertyMetadata(0.0, OnHorizontalScrollOffsetChanged));

        private static void OnHorizontalScrollOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.ScrollViewer.ScrollToHorizontalOffset(_this.HorizontalScrollOffset);
            }
        }

        /// <summary>
        /// Vertical counterpart of HorizontalScrollOffset, animated by ScrollToCenter and forwarded
        /// to ScrollToVerticalOffset.
        /// </summary>
        public double VerticalScrollOffset
        {
            get { return (double)GetValue(VerticalScrollOffsetProperty); }
            set { SetValue(VerticalScrollOffsetProperty, value); }
        }
        public static readonly DependencyProperty VerticalScrollOffsetProperty = DependencyProperty.Register(nameof(VerticalScrollOffset), typeof(double), typeof(ApplicationGraphControl), new FrameworkPropertyMetadata((double)0, OnVerticalScrollOffsetChanged));

        private static void OnVerticalScrollOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.ScrollViewer.ScrollToVerticalOffset(_this.VerticalScrollOffset);
            }
        }

        /// <summary>
        /// Two-way flag that shows the inline text editor over the selected node when true and
        /// hides it when false. Losing focus in the editor resets it to false.
        /// </summary>
        public bool IsEditTextMode
        {
            get { return (bool)GetValue(IsEditTextModeProperty); }
            set { SetValue(IsEditTextModeProperty, value); }
        }
        public static readonly DependencyProperty IsEditTextModeProperty = DependencyProperty.Register(nameof(IsEditTextMode), typeof(bool), typeof(ApplicationGraphControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsEditTextModeChanged));

        private static void OnIsEditTextModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.EditNodeText((bool)args.NewValue);
            }
        }

        public bool UseFontSizes
        {
            get { return (bool)GetValue(UseFontSizesProperty); }
            set { SetValue(UseFontSizesProperty, value); }
        }
        public static readonly DependencyProperty UseFontSizesProperty = DependencyProperty.Register(nameof(UseFontSizes), typeof(bool), typeof(ApplicationGraphControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnUseFontSizesChanged));

        /// <summary>
        /// The empty Invoke at ContextIdle priority blocks until the dispatcher has run queued work
        /// of higher priority, such as pending layout and rendering, before the deferred relayout
        /// is requested.
        /// </summary>
        private static void OnUseFontSizesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.Dispatcher.Invoke(() => {
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                _this.Relayout(false);
            }
        }

        public bool UseHeatMap
        {
            get { return (bool)GetValue(UseHeatMapProperty); }
            set { SetValue(UseHeatMapProperty, value); }
        }
        public static readonly DependencyProperty UseHeatMapProperty = DependencyProperty.Register(nameof(UseHeatMap), typeof(bool), typeof(ApplicationGraphControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnUseHeatMapPropertyChanged));

        /// <summary>
        /// Toggling the heat map changes node heights (see MeasureNode) and redraws the blur layer,
        /// so a deferred relayout is requested.
        /// </summary>
        private static void OnUseHeatMapPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ApplicationGraphControl _this = sender as ApplicationGraphControl;
            if (_this != null)
            {
                _this.Relayout(false);
            }
        }

        /// <summary>
        /// Points the control at its theme style by its own type and clips content to its bounds by
        /// default.
        /// </summary>
        static ApplicationGraphControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationGraphControl), new FrameworkPropertyMetadata(typeof(ApplicationGraphControl)));
            ClipToBoundsProperty.OverrideMetadata(typeof(ApplicationGraphControl), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// The dictionaries must exist before OnLoaded builds the node tree. The size handler keeps
        /// m_GraphCenterPoint current for ScrollToCenter.
        /// </summary>
        public ApplicationGraphControl()
        {
            m_Nodes = new Dictionary<GraphNode, GraphNodeControl>();
            m_Links = new Dictionary<GraphLink, GraphLinkControl>();
            HeatMapOffset = new Point();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnSizeChanged;

            // Pack URI prefix into the resources assembly that holds the cursor files.
            string cursorsPack = @"pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/";
            if (GrabCursor == null) GrabCursor = new System.Windows.Input.Cursor(Application.GetResourceStream(new Uri(cursorsPack + "Grab.cur")).Stream);
            if (GrabbingCursor == null) GrabbingCursor = new System.Windows.Input.Cursor(Application.GetResourceStream(new Uri(cursorsPack + "Grabbing.cur")).Stream);
        }

        /// <summary>
        /// Runs the graph's own measure pass and then claims all the space offered, whatever the
        /// graph's size; scrolling is handled by the template's ScrollViewer.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);
            MeasureAll();
            return availableSize;
        }

        /// <summary>
        /// When a deferred Relayout is pending, the recenter is queued at Input priority so it runs
        /// after this layout pass, once node Rects and ScrollViewer extents are current.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            ArrangeAll();
            if (RecenterRequired)
            {
                RecenterRequired = false;
                this.Dispatcher.InvokeAsync(() => {
                    ScrollToCenter(AnimationDuration);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
            return finalSize;
        }

        /// <summary>
        /// The template must provide PART_Canvas inside a Grid, since the debug rectangles and
        /// mouse handlers below use Canvas and ScrollGrid without null checks. The other parts are
        /// optional.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ScrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            Canvas = GetTemplateChild("PART_Canvas") as Canvas;
            if (Canvas != null)
                ScrollGrid = Canvas.Parent as Grid;
            HeatMap = GetTemplateChild("PART_HeatMap") as Image;
            FieldUsageView = GetTemplateChild("PART_FieldUsage") as FieldUsageView;
            EditTextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (EditTextBox != null)
            {
                EditTextBox.KeyUp += OnEditTextBoxKeyUp;
                EditTextBox.LostFocus += OnEditTextBoxLostFocus;
            }
            SetScaleTransform();

            // Layout-debugging rectangles: the three extent shapes sit behind everything (negative
            // Z), and the location marker sits above the nodes (Z 2) and links (Z 1).
            m_CanvasShape = new Rectangle() { Fill = Brushes.Yellow };
            m_TotalShape = new Rectangle() { Fill = Brushes.Green };
            m_ChildrenShape = new Rectangle() { Fill = Brushes.DodgerBlue };
            m_LocationShape = new Rectangle() { Fill = Brushes.Red };
            Canvas.Children.Add(m_CanvasShape);
            Canvas.Children.Add(m_TotalShape);
            Canvas.Children.Add(m_ChildrenShape);
            Canvas.Children.Add(m_LocationShape);
            Panel.SetZIndex(m_CanvasShape, -3);
            Panel.SetZIndex(m_TotalShape, -2);
            Panel.SetZIndex(m_ChildrenShape, -1);
            Panel.SetZIndex(m_LocationShape, 9);

            ScrollGrid.Cursor = GrabCursor;
            // Panning is wired to the grid around the canvas. The preview handler only starts a
            // drag when the press lands on empty grid or canvas background.
            ScrollGrid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            ScrollGrid.MouseLeftButtonUp += OnMouseLeftButtonUp;
            ScrollGrid.MouseMove += OnMouseMove;
        }

        /// <summary>
        /// Does nothing until DataContext is an ApplicationGraphViewModel. The routed handlers are
        /// added on every load to match their removal in OnUnloaded, but the node tree and
        /// collection subscriptions are only set up the first time, while RootNode is still null.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ApplicationGraphViewModel viewModel = DataContext as ApplicationGraphViewModel;
            if (viewModel == null)
                return;
            AddHandler(GraphNodeControl.NodeExpandedEvent, new RoutedEventHandler(OnNodeExpanded));
            AddHandler(GraphNodeControl.NodeSelectedEvent, new RoutedEventHandler(OnNodeSelected));
            AddHandler(GraphNodeControl.NodeOpenedEvent, new RoutedEventHandler(OnNodeOpened));
            if (RootNode != null)
                return;
            RootNode = CreateNodeControl(null, viewModel.RootNode);
            // The root node only serves as the anchor of the tree and is never shown itself.
            RootNode.Visibility = Visibility.Hidden;
            ((INotifyCollectionChanged)viewModel.Nodes).CollectionChanged += OnNodesCollectionChanged;
            ((INotifyCollectionChanged)viewModel.Links).CollectionChanged += OnLinksCollectionChanged;
            // The immediate pass lays out and jumps at once; the deferred pass then triggers an
            // animated recenter after the next real layout pass. Focus is taken so the arrow-key
            // navigation in OnPreviewKeyDown works at once.
            Relayout(true);
            Relayout(false);
            Focus();
            e.Handled = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // New delegate instances match the added ones because delegate equality compares
            // target and method.
            RemoveHandler(GraphNodeControl.NodeExpandedEvent, new RoutedEventHandler(OnNodeExpanded));
            RemoveHandler(GraphNodeControl.NodeSelectedEvent, new RoutedEventHandler(OnNodeSelected));
            RemoveHandler(GraphNodeControl.NodeOpenedEvent, new RoutedEventHandler(OnNodeOpened));
        }

        /// <summary>
        /// The centre point is in this control's coordinates and is what ScrollToCenter aims the
        /// selected node at.
        /// </summary>
        private void OnSizeChanged(object sender, RoutedEventArgs e)
        {
            m_GraphCenterPoint.X = ActualWidth / 2;
            m_GraphCenterPoint.Y = ActualHeight / 2;
            Relayout(false);
            e.Handled = true;
        }

        /// <summary>
        /// Checking IsMouseDirectlyOver means clicks on nodes, links or the edit box are left to
        /// them, and only background presses start a drag. Capturing the mouse keeps move and up
        /// events coming while the pointer is outside the grid.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!ScrollGrid.IsMouseDirectlyOver && !Canvas.IsMouseDirectlyOver)
                return;
            if (ScrollGrid.CaptureMouse())
            {
                IsGrabbing = true;
                GrabStartPoint = e.GetPosition(this);
                GrabScrollPoint = new Point(ScrollViewer.HorizontalOffset, ScrollViewer.VerticalOffset);
                ScrollGrid.Cursor = GrabbingCursor;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsGrabbing)
            {
                ScrollGrid.ReleaseMouseCapture();
                ScrollGrid.Cursor = GrabCursor;
                IsGrabbing = false;
            }
        }

        /// <summary>
        /// The scroll moves opposite to the mouse so the content follows the cursor. For example, a
        /// drag 30 pixels to the right gives an offset of -30, and the view scrolls 30 pixels left
        /// from GrabScrollPoint.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsGrabbing)
            {
                Point p = e.GetPosition(this);
                Vector offset = GrabStartPoint - p;
                ScrollViewer.ScrollToHorizontalOffset(GrabScrollPoint.X + offset.X);
                ScrollViewer.ScrollToVerticalOffset(GrabScrollPoint.Y + offset.Y);
            }
        }

        /// <summary>
        /// While the edit box has keyboard focus, keys go through normally so text editing works.
        /// Otherwise, with a selection, the arrow keys move the view model's selection to a
        /// neighbouring node, and Ctrl+Up or Ctrl+Down run the reorder commands. Arrows are marked
        /// handled even when no neighbour exists, so the ScrollViewer does not scroll on them.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (EditTextBox != null && EditTextBox.IsKeyboardFocusWithin)
            {
                base.OnPreviewKeyDown(e);
                return;
            }
            if (SelectedNode != null)
            {
                ApplicationGraphViewModel viewModel = DataContext as ApplicationGraphViewModel;
                if (viewModel == null)
                    return;
                switch (e.Key)
                {
                    case Key.Left:
                        {
                            GraphNode node = viewModel.FindNodeLeft(viewModel.SelectedNode);
                            if (node != null)
                                viewModel.SelectedNode = node;
                            e.Handled = true;
                            break;
                        }
                    case Key.Right:
                        {
                            GraphNode node = viewModel.FindNodeRight(viewModel.SelectedNode);
                            if (node != null)
                                viewModel.SelectedNode = node;
                            e.Handled = true;
                            break;
                        }
                    case Key.Up:
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                viewModel.ReorderUpCommand.Execute(viewModel.SelectedNode);
                            }
                            else
                            {
                                GraphNode node = viewModel.FindNodeAbove(viewModel.SelectedNode);
                                if (node != null)
                                    viewModel.SelectedNode = node;
                            }
                            e.Handled = true;
                            break;
                        }
                    case Key.Down:
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                viewModel.ReorderDownCommand.Execute(viewModel.SelectedNode);
                            }
                            else
                            {
                                GraphNode node = viewModel.FindNodeBelow(viewModel.SelectedNode);
                                if (node != null)
                                    viewModel.SelectedNode = node;
                            }
                            e.Handled = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Both keys hand focus back to the control, which raises LostFocus and so ends edit mode
        /// through OnEditTextBoxLostFocus. Escape clears the box's text first.
        /// </summary>
        private void OnEditTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    Focus();
                    e.Handled = true;
                    break;

                case Key.Escape:
                    EditTextBox.Clear();
                    Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Hides the editor via the IsEditTextMode callback and relayouts, since edited text can
        /// change the node's size.
        /// </summary>
        private void OnEditTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            IsEditTextMode = false;
            Relayout(false);
        }

        /// <summary>
        /// Runs the layout passes synchronously, without waiting for WPF's layout pass, so the
        /// expanded subtree is placed before the unanimated jump to the selection.
        /// </summary>
        private void OnNodeExpanded(object sender, RoutedEventArgs e)
        {
            MeasureAll();
            ArrangeAll();
            this.ScrollToCenter(0);
        }

        /// <summary>
        /// Turns a double-click-style open request from a node control into the view model's
        /// OpenNodeCommand for that node's GraphNode.
        /// </summary>
        private void OnNodeOpened(object sender, RoutedEventArgs e)
        {
            GraphNodeControl node = e.OriginalSource as GraphNodeControl;
            if (node != null)
            {
                ApplicationGraphViewModel viewModel = DataContext as ApplicationGraphViewModel;
                if (viewModel != null)
                {
                    viewModel.OpenNodeCommand.Execute(node.DataContext as GraphNode);
                }
            }
        }

        /// <summary>
        /// Selection starts in a node control and flows through the SelectedNode property and its
        /// callback.
        /// </summary>
        private void OnNodeSelected(object sender, RoutedEventArgs e)
        {
            GraphNodeControl node = e.OriginalSource as GraphNodeControl;
            if (node != null)
            {
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Keeps the node-control tree in step with the view model's Nodes collection. Replace
        /// actions are not handled. A Move reports only its direction, derived from the start
        /// indices, to OnNodesMoved.
        /// </summary>
        private void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (GraphNode node in e.NewItems)
                        {
                            OnNodeAdded(node);
                        }
                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (GraphNode node in e.OldItems)
                        {
                            OnNodeDeleted(node);
                        }
                        break;
                    }
                
                case NotifyCollectionChangedAction.Reset:
                    {
                        OnNodesReset(RootNode);
                        break;
                    }
                
                case NotifyCollectionChangedAction.Move:
                    {
                        foreach (GraphNode node in e.NewItems)
                        {
                            OnNodesMoved(node, e.NewStartingIndex > e.OldStartingIndex);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// An unknown or null parent falls back to RootNode, so the new control always lands
        /// somewhere in the tree. CreateNodeControl also builds controls for any child nodes the
        /// GraphNode already has.
        /// </summary>
        private void OnNodeAdded(GraphNode node)
        {
            GraphNodeControl nodeControl = FindNodeControl(node.ParentNode);
            if (nodeControl == null) nodeControl = RootNode;
            CreateNodeControl(nodeControl, node);
            Relayout(false);
        }

        /// <summary>
        /// Splices the deleted node's children into its parent's list at the deleted node's
        /// position, so they keep their order. For example, parent children [A, X, B] with X having
        /// [c1, c2] become [A, c1, c2, B]. Then the control is detached from the canvas, the
        /// dictionary and its own lists.
        /// </summary>
        private void OnNodeDeleted(GraphNode node)
        {
            GraphNodeControl nodeControl = FindNodeControl(node);
            if (nodeControl != null)
            {
                GraphNodeControl parentControl = nodeControl.ParentNode;
                int i = parentControl.ChildNodes.IndexOf(nodeControl);
                parentControl.ChildNodes.Remove(nodeControl);
                foreach (GraphNodeControl child in nodeControl.ChildNodes)
                {
                    child.ParentNode = parentControl;
                    parentControl.ChildNodes.Insert(i++, child);
                }
                Canvas.Children.Remove(nodeControl);
                m_Nodes.Remove(node);
                nodeControl.ParentNode = null;
                nodeControl.ChildNodes.Clear();
                nodeControl.Links.Clear();
                Relayout(false);
            }
        }

        /// <summary>
        /// Recurses to the leaves first, then removes each non-root control and its links from the
        /// canvas and dictionaries. RootNode itself stays registered but ends with no children and
        /// no links.
        /// </summary>
        private void OnNodesReset(GraphNodeControl nodeControl)
        {
            foreach (GraphNodeControl child in nodeControl.ChildNodes)
            {
                OnNodesReset(child);
            }
            nodeControl.ChildNodes.Clear();
            if (nodeControl != RootNode)
            {
                Canvas.Children.Remove(nodeControl);
                GraphNode node = nodeControl.DataContext as GraphNode;
                if (node != null)
                    m_Nodes.Remove(node);
            }
            foreach (GraphLinkControl link in nodeControl.Links)
            {
                Canvas.Children.Remove(link);
                GraphLink graphLink = link.DataContext as GraphLink;
                if (graphLink != null)
                    m_Links.Remove(graphLink);
            }
            nodeControl.Links.Clear();
            Relayout(false);
        }

        /// <summary>
        /// Shifts the control exactly one position toward the move direction within its parent's
        /// children. For example, index 2 with moveDown becomes index 3, whatever the actual
        /// distance of the collection move.
        /// </summary>
        private void OnNodesMoved(GraphNode node, bool moveDown)
        {
            GraphNodeControl nodeControl = FindNodeControl(node);
            if (nodeControl != null)
            {
                GraphNodeControl parentControl = nodeControl.ParentNode;
                int i = parentControl.ChildNodes.IndexOf(nodeControl);
                int j = moveDown ? i + 1 : i - 1;
                parentControl.ChildNodes.Remove(nodeControl);
                parentControl.ChildNodes.Insert(j, nodeControl);
                Relayout(false);
            }
        }

        /// <summary>
        /// Mirrors the view model's Links collection. Move and Replace actions are not handled.
        /// </summary>
        private void OnLinksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (GraphLink link in e.NewItems)
                        {
                            OnLinkAdded(link);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (GraphLink link in e.OldItems)
                        {
                            OnLinkDeleted(link);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        OnLinksReset(RootNode);
                        break;
                    }
            }
        }

        /// <summary>
        /// Both endpoints are resolved through FindNodeControl, so a null endpoint resolves to
        /// RootNode.
        /// </summary>
        private void OnLinkAdded(GraphLink link)
        {
            GraphNodeControl fromNodeControl = FindNodeControl(link.FromNode);
            GraphNodeControl toNodeControl = FindNodeControl(link.ToNode);
            CreateLinkControl(fromNodeControl, toNodeControl, link);
            Relayout(false);
        }

        /// <summary>
        /// Each link control sits in both endpoints' Links lists, so it is removed from both before
        /// it is taken off the canvas and out of m_Links.
        /// </summary>
        private void OnLinkDeleted(GraphLink link)
        {
            GraphLinkControl linkControl = FindLinkControl(link);
            if (linkControl != null)
            {
                GraphNodeControl n1 = linkControl.Node1;
                GraphNodeControl n2 = linkControl.Node2;
                if (n1 != null && n1.Links.Contains(linkControl))
                    n1.Links.Remove(linkControl);
                if (n2 != null && n2.Links.Contains(linkControl))
                    n2.Links.Remove(linkControl);
                Canvas.Children.Remove(linkControl);
                m_Links.Remove(link);
                linkControl.Node1 = null;
                linkControl.Node2 = null;
                Relayout(false);
            }
        }

        /// <summary>
        /// Only requests a deferred relayout; no link controls are removed here.
        /// </summary>
        private void OnLinksReset(GraphNodeControl nodeControl)
        {
            Relayout(false);
        }

        /// <summary>
        /// Registers the control in m_Nodes; Dictionary.Add throws if the GraphNode already has
        /// one. Z index 2 draws nodes above links (1). Child controls are created recursively,
        /// skipping any already registered. A link is only created from its source end (FromNode ==
        /// node) and only when the target control already exists, so each link is built once.
        /// </summary>
        private GraphNodeControl CreateNodeControl(GraphNodeControl parentNodeControl, GraphNode node)
        {
            GraphNodeControl nodeControl = new GraphNodeControl() { DataContext = node, ParentNode = parentNodeControl };
            m_Nodes.Add(node, nodeControl);
            if (parentNodeControl != null)
                parentNodeControl.ChildNodes.Add(nodeControl);
            Canvas.Children.Add(nodeControl);
            Panel.SetZIndex(nodeControl, 2);
            foreach (GraphNode childNode in node.ChildNodes)
            {
                GraphNodeControl nc = FindNodeControl(childNode);
                if (nc == null)
                    CreateNodeControl(nodeControl, childNode);
            }
            foreach (GraphLink nodeLink in node.Links)
            {
                GraphLinkControl nc = FindLinkControl(nodeLink);
                if ((nc == null) && (nodeLink.FromNode == node))
                {
                    GraphNodeControl toNodeControl = FindNodeControl(nodeLink.ToNode);
                    if (toNodeControl != null)
                        CreateLinkControl(nodeControl, toNodeControl, nodeLink);
                }
            }
            this.InvalidateMeasure();
            this.InvalidateArrange();
            return nodeControl;
        }

        /// <summary>
        /// Null links and links that already have a control are ignored. The new control is added
        /// to both endpoints' Links lists, which MeasureNode, ArrangeLinks and OnLinkDeleted rely
        /// on.
        /// </summary>
        private void CreateLinkControl(GraphNodeControl fromNodeControl, GraphNodeControl toNodeControl, GraphLink link)
        {
            if (link == null)
                return;
            GraphLinkControl linkControl = FindLinkControl(link);
            if (linkControl != null)
                return;
            linkControl = new GraphLinkControl()
                { DataContext = link, Node1 = fromNodeControl, Node2 = toNodeControl, LinkType = link.LinkType };
            fromNodeControl.Links.Add(linkControl);
            toNodeControl.Links.Add(linkControl);
            m_Links.Add(link, linkControl);
            Canvas.Children.Add(linkControl);
            Panel.SetZIndex(linkControl, 1);
            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// Null means the top of the tree and maps to RootNode. An unregistered node gives null.
        /// </summary>
        public GraphNodeControl FindNodeControl(GraphNode node)
        {
            if (node == null)
                return RootNode;
            GraphNodeControl nc;
            if (m_Nodes.TryGetValue(node, out nc))
                return nc;
            return null;
        }

        public GraphLinkControl FindLinkControl(GraphLink link)
        {
            GraphLinkControl lc;
            if (link != null && m_Links.TryGetValue(link, out lc))
                return lc;
            return null;
        }

        /// <summary>
        /// m_MaxSize is the root's unscaled total subtree size; the canvas gets that size times
        /// ScaleFactor before the scroll padding is recomputed.
        /// </summary>
        private void MeasureAll()
        {
            // Measuring proceeds in reverse order to arranging, from child to parent.
            m_MaxSize = new Size(0, 0);
            if (RootNode != null)
            {
                MeasureNode(RootNode);
                m_MaxSize.Width = RootNode.TotalSize.Width;
                m_MaxSize.Height = RootNode.TotalSize.Height;
            }
            Canvas.Width = m_MaxSize.Width * ScaleFactor;
            Canvas.Height = m_MaxSize.Height * ScaleFactor;
            SetScrollingSize();
        }

        /// <summary>
        /// Computes TotalSize, the box of a node plus its laid-out subtree, and ChildrenSize, the
        /// column of its direct children. Non-viewable nodes are measured with zero space, and only
        /// stale controls are re-measured. For example, a viewable non-root node 100x20 with two
        /// viewable expanded children, each TotalSize 30x20, gives ChildrenSize 30x50 (20 + 10
        /// spacing + 20) and TotalSize 180x50 (100 + 50 spacing + 30 wide).
        /// </summary>
        private void MeasureNode(GraphNodeControl node)
        {
            if (node.IsMeasureValid == false)
            {
                if (node.IsViewable)
                    node.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                else
                    node.Measure(new Size(0, 0));
            }
            Size childrenSize = new Size(0, 0);
            Size totalSize = new Size(node.DesiredSize.Width, node.DesiredSize.Height);
            // With the heat map on, a viewable node gets extra height of HorizontalSpacing times
            // its heat, for example 20 more for a heat of 0.4.
            if (node.IsViewable && UseHeatMap)
                totalSize.Height += HorizontalSpacing * node.Heat;
            if (node.ChildNodes.Count > 0 && node.IsExpanded)
            {
                Size childrenTotalSize = new Size(0, 0);
                GraphNodeControl lastViewableChildNode = null;
                foreach (GraphNodeControl childNode in node.ChildNodes)
                {
                    if (childNode.IsViewable)
                    {
                        // Vertical spacing goes only between viewable children, never before the
                        // first one, and hidden children add no gap.
                        if (lastViewableChildNode != null)
                        {
                            childrenSize.Height += VerticalSpacing;
                            childrenTotalSize.Height += VerticalSpacing;
                        }
                        lastViewableChildNode = childNode;
                    }
                    // Children are measured before their sizes are read, so totals build up from
                    // the leaves.
                    MeasureNode(childNode);
                    childrenSize.Width = Math.Max(childrenSize.Width, childNode.DesiredSize.Width);
                    childrenSize.Height += childNode.TotalSize.Height;
                    childrenTotalSize.Width = Math.Max(childrenTotalSize.Width, childNode.TotalSize.Width);
                    childrenTotalSize.Height += childNode.TotalSize.Height;
                }
                if (node.IsViewable && node.ParentNode != null)
                    totalSize.Width += HorizontalSpacing;
                totalSize.Width += childrenTotalSize.Width;
                totalSize.Height = Math.Max(totalSize.Height, childrenTotalSize.Height);
            }
            double linkHeight = 0.0;
            // A visible Ancestor-type link that starts at this node reserves a fixed 40 extra
            // height once, however many such links there are.
            foreach (GraphLinkControl linkControl in node.Links)
            {
                if ((linkControl.Visibility == Visibility.Visible) && (linkControl.Node1 == node) && (linkControl.LinkType == LinkTypes.Ancestor))
                {
                    linkHeight = 40.0;
                    totalSize.Height += linkHeight;
                    break;
                }
            }
            node.TotalSize = totalSize;
            node.ChildrenSize = childrenSize;
        }

        /// <summary>
        /// The root is placed at the left edge, halfway down the measured height. Links and the
        /// heat map depend on the node positions, so they come after ArrangeNode.
        /// </summary>
        private void ArrangeAll()
        {
            // Arranging proceeds from top to bottom:
            if (RootNode != null)
            {
                RootNode.Location = new Point(0, m_MaxSize.Height / 2);
                ArrangeNode(RootNode);
                ArrangeLinks(RootNode);
                CreateHeatMapLayer();
                ShowLayoutDebugging();
            }
        }

        /// <summary>
        /// Children are stacked in a column to the right of the node, centred as a block on the
        /// node's vertical middle, and each child is centred in its own TotalSize band. For
        /// example, a node at y=100, height 20 and total height 50 starts children at 100 + 10 - 25
        /// = 85. Rect records the node's final box for ScrollToCenter, the heat map and the debug
        /// shapes.
        /// </summary>
        private void ArrangeNode(GraphNodeControl node)
        {
            Canvas.SetLeft(node, node.Location.X);
            Canvas.SetTop(node, node.Location.Y);

            // Non-viewable nodes take no space, so their children start at the node's own
            // location.
            double width = node.IsViewable ? node.DesiredSize.Width : 0.0;
            double height = node.IsViewable ? node.DesiredSize.Height : 0.0;
            double childLeft = node.Location.X + width;
            double childTop = node.Location.Y + height / 2 - node.TotalSize.Height / 2;
            if (node.IsViewable && node.ParentNode != null)
                childLeft += HorizontalSpacing;
            if (node.IsExpanded)
            {
                foreach (GraphNodeControl childNode in node.ChildNodes)
                {
                    childNode.Location = new Point(childLeft, childTop + childNode.TotalSize.Height / 2 - childNode.DesiredSize.Height / 2);
                    ArrangeNode(childNode);
                    childTop += childNode.TotalSize.Height;
                    if (childNode.IsViewable)
                        childTop += VerticalSpacing;
                }
            }
            node.Rect = new Rect(Canvas.GetLeft(node), Canvas.GetTop(node), width, height);
        }

        /// <summary>
        /// Walks the whole tree and arranges each link whose two endpoint controls are both
        /// Visible. A link is reached through both endpoints' lists.
        /// </summary>
        private void ArrangeLinks(GraphNodeControl node)
        {
            foreach (GraphLinkControl link in node.Links)
            {
                if (link.Node1.Visibility == Visibility.Visible && link.Node2.Visibility == Visibility.Visible)
                    link.Arrange();
            }
            foreach (GraphNodeControl childNode in node.ChildNodes)
            {
                ArrangeLinks(childNode);
            }
        }

        /// <summary>
        /// Immediate mode measures, arranges and jumps to the selection now, cancelling any pending
        /// deferred recenter. Deferred mode invalidates layout and leaves the animated recenter to
        /// ArrangeOverride.
        /// </summary>
        internal void Relayout(bool immediate)
        {
            if (immediate)
            {
                MeasureAll();
                ArrangeAll();
                ScrollToCenter(0.0);
                RecenterRequired = false;
            }
            else
            {
                this.InvalidateMeasure();
                this.InvalidateArrange();
                RecenterRequired = true;
            }
        }

        /// <summary>
        /// Pads the grid around the canvas by the viewport size, so even an edge node can be
        /// scrolled to the middle. For example, with a 800x600 viewport and a 1000x300 graph at
        /// scale 1, the grid becomes max(1800, 1600) by max(900, 1200), that is 1800x1200, and the
        /// margin centres the canvas in it.
        /// </summary>
        private void SetScrollingSize()
        {
            // This small bit of voodoo is required to make the scroll viewer able to move text
            // into the middle of the control.
            Grid parentGrid = VisualTreeHelper.GetParent(Canvas) as Grid;
            if (parentGrid != null)
            {
                ScrollContentPresenter parentScrollContentPresenter = VisualTreeHelper.GetParent(parentGrid) as ScrollContentPresenter;
                if (parentScrollContentPresenter != null)
                {
                    double width = Math.Max(m_MaxSize.Width * ScaleFactor + parentScrollContentPresenter.ActualWidth, parentScrollContentPresenter.ActualWidth * 2);
                    double height = Math.Max(m_MaxSize.Height * ScaleFactor + parentScrollContentPresenter.ActualHeight, parentScrollContentPresenter.ActualHeight * 2);
                    Canvas.Margin = new Thickness(
                        (width - Canvas.ActualWidth) / 2,
                        (height - Canvas.ActualHeight) / 2,
                        0, 0);
                    parentGrid.Width = width;
                    parentGrid.Height = height;
                }
            }
        }

        /// <summary>
        /// Returns early while Canvas.Width or Height is still NaN, before MeasureAll has sized the
        /// canvas. The selected node's scaled centre, moved into grid coordinates, minus the
        /// control's centre gives the scroll offset that centres it. The offset is clamped to the
        /// scrollable range. For example, a centre at (1200, 700) in an 800x600 control gives
        /// offsets (800, 400). With no selection, the view scrolls to (0, 0).
        /// </summary>
        private void ScrollToCenter(double duration)
        {
            if (double.IsNaN(Canvas.Width) || double.IsNaN(Canvas.Height))
                return;
            Vector delta = new Vector(0, 0);
            if (SelectedNode != null)
            {
                Point selectedPoint = new Point(
                    (SelectedNode.Rect.Left + SelectedNode.Rect.Width / 2) * ScaleFactor,
                    (SelectedNode.Rect.Top + SelectedNode.Rect.Height / 2) * ScaleFactor);
                // Updates the position of the selected node regardless of any pending changes in
                // the layout of the children.
                UpdateLayout();
                Point translateOffset = Canvas.TranslatePoint(new Point(), ScrollGrid);
                selectedPoint.Offset(translateOffset.X, translateOffset.Y);
                delta = selectedPoint - m_GraphCenterPoint;
                delta.X = Math.Max(0.0, delta.X);
                delta.Y = Math.Max(0.0, delta.Y);
                delta.X = Math.Min(ScrollViewer.ScrollableWidth, delta.X);
                delta.Y = Math.Min(ScrollViewer.ScrollableHeight, delta.Y);
            }
            // The two animations drive the scroll-offset dependency properties, whose callbacks
            // move the ScrollViewer. A duration of 0 jumps straight to the target.
            DoubleAnimation horizontalAnimation = new DoubleAnimation();
            horizontalAnimation.From = ScrollViewer.HorizontalOffset;
            horizontalAnimation.To = delta.X;
            horizontalAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            horizontalAnimation.DecelerationRatio = 0.5;
            Storyboard.SetTarget(horizontalAnimation, this);
            Storyboard.SetTargetProperty(horizontalAnimation, new PropertyPath(HorizontalScrollOffsetProperty));
            DoubleAnimation verticalAnimation = new DoubleAnimation();
            verticalAnimation.From = ScrollViewer.VerticalOffset;
            verticalAnimation.To = delta.Y;
            verticalAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            verticalAnimation.DecelerationRatio = 0.5;
            Storyboard.SetTarget(verticalAnimation, this);
            Storyboard.SetTargetProperty(verticalAnimation, new PropertyPath(VerticalScrollOffsetProperty));
            // Stopping the previous storyboard first stops an earlier recenter from fighting the
            // new one. It is begun as controllable so that Stop(this) can reach it next time.
            if (Storyboard != null)
            {
                Storyboard.Stop(this);
            }
            Storyboard = new Storyboard();
            Storyboard.AutoReverse = false;
            Storyboard.FillBehavior = FillBehavior.HoldEnd;
            Storyboard.Children.Add(horizontalAnimation);
            Storyboard.Children.Add(verticalAnimation);
            Storyboard.Begin(this, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Uses a LayoutTransform rather than a RenderTransform, so the scaled canvas takes part in
        /// layout and scrolling at its scaled size.
        /// </summary>
        private void SetScaleTransform()
        {
            ScaleTransform transform = new ScaleTransform();
            transform.ScaleX = ScaleFactor;
            transform.ScaleY = ScaleFactor;
            Canvas.LayoutTransform = transform;
        }

        /// <summary>
        /// The offset starts at Double.MaxValue, so CreateHeatMapBlur can fold it down to the
        /// smallest left and top of all drawn blurs. A DrawingImage is sized to its drawing's
        /// bounds, so the margin moves the image back to where those bounds start on the canvas.
        /// </summary>
        private void CreateHeatMapLayer()
        {
            DrawingVisual visual = new DrawingVisual();
            if (UseHeatMap)
            {
                HeatMapOffset = new Point(Double.MaxValue, Double.MaxValue);
                using (DrawingContext drawingContext = visual.RenderOpen())
                {
                    CreateHeatMapBlur(drawingContext, RootNode);
                }
            }
            HeatMap.Source = new DrawingImage(visual.Drawing);
            HeatMap.Margin = new Thickness(HeatMapOffset.X, HeatMapOffset.Y, 0, 0);
        }

        /// <summary>
        /// Draws a radial white glow centred on each visible node, growing with heat in size and
        /// opacity, then recurses into the children whatever the node's own visibility. For
        /// example, an 80x20 node with heat 0.5 gets half-extents of (160 + 50) / 2 = 105 by (40 +
        /// 20) / 2 = 30, a 210x60 rectangle, and alpha 127 after the byte cast truncates 127.5.
        /// </summary>
        private void CreateHeatMapBlur(DrawingContext drawingContext, GraphNodeControl node)
        {
            if (node.Visibility == Visibility.Visible)
            {
                Point center = new Point(node.Location.X + node.Rect.Width / 2, node.Location.Y + node.Rect.Height / 2);
                double heat = (node.DataContext as GraphNode).Heat;
                double width = (node.Rect.Width * 2 + 100 * heat) / 2;
                double height = (node.Rect.Height * 2 + 40 * heat) / 2;
                byte alpha = (byte)(heat * 255);
                RadialGradientBrush brush = new RadialGradientBrush();
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(alpha, 255, 255, 255), 0));
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(alpha, 255, 255, 255), 0.3));
                brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1));
                drawingContext.DrawRectangle(brush, null, new Rect(center.X - width, center.Y - height, width * 2, height * 2));
                HeatMapOffset = new Point(
                    Math.Min(HeatMapOffset.X, center.X - width),
                    Math.Min(HeatMapOffset.Y, center.Y - height)
                );
            }
            foreach (GraphNodeControl childNode in node.ChildNodes)
            {
                CreateHeatMapBlur(drawingContext, childNode);
            }
        }

        /// <summary>
        /// Draws only when DebugLayout is nonzero. The yellow rectangle shows the whole measured
        /// graph, and for the selected node green shows its TotalSize band, blue its children
        /// column, and a small red square marks its Location.
        /// </summary>
        private void ShowLayoutDebugging()
        {
            if (DebugLayout != 0)
            {
                m_CanvasShape.Width = m_MaxSize.Width;
                m_CanvasShape.Height = m_MaxSize.Height;
                if (SelectedNode != null)
                {
                    Canvas.SetLeft(m_TotalShape, SelectedNode.Location.X);
                    Canvas.SetTop(m_TotalShape, SelectedNode.Location.Y + SelectedNode.DesiredSize.Height / 2 - SelectedNode.TotalSize.Height / 2);
                    m_TotalShape.Width = SelectedNode.TotalSize.Width;
                    m_TotalShape.Height = SelectedNode.TotalSize.Height;

                    Canvas.SetLeft(m_ChildrenShape, SelectedNode.Location.X + SelectedNode.DesiredSize.Width + HorizontalSpacing);
                    Canvas.SetTop(m_ChildrenShape, SelectedNode.Location.Y + SelectedNode.DesiredSize.Height / 2 - SelectedNode.ChildrenSize.Height / 2);
                    m_ChildrenShape.Width = SelectedNode.ChildrenSize.Width;
                    m_ChildrenShape.Height = SelectedNode.ChildrenSize.Height;

                    Canvas.SetLeft(m_LocationShape, SelectedNode.Location.X - 2);
                    Canvas.SetTop(m_LocationShape, SelectedNode.Location.Y - 2);
                    m_LocationShape.Width = 5;
                    m_LocationShape.Height = 5;
                }
            }
        }

        /// <summary>
        /// Showing needs a selected node, since its canvas position, size and HeatFontSize are
        /// copied onto the edit box. The maximum Z index puts the box above every node and link.
        /// Hiding returns focus to the control before the box disappears.
        /// </summary>
        private void EditNodeText(bool show)
        {
            if (EditTextBox == null)
                return;
            if (show)
            {
                GraphNodeControl node = SelectedNode;
                Panel.SetZIndex(EditTextBox, Int32.MaxValue);
                Canvas.SetLeft(EditTextBox, Canvas.GetLeft(node));
                Canvas.SetTop(EditTextBox, Canvas.GetTop(node));
                EditTextBox.Width = node.ActualWidth;
                EditTextBox.Height = node.ActualHeight;
                EditTextBox.FontSize = node.HeatFontSize;
                EditTextBox.Visibility = Visibility.Visible;
                EditTextBox.SelectAll();
                Keyboard.Focus(EditTextBox);
            }
            else
            {
                this.Focus();
                EditTextBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Half of the control's actual size, set in OnSizeChanged; the point ScrollToCenter aims
        /// the selected node at.
        /// </summary>
        private Point m_GraphCenterPoint;
        /// <summary>
        /// Unscaled size of the whole graph from the last MeasureAll, used for the canvas size, the
        /// scroll padding and the root's vertical position.
        /// </summary>
        private Size m_MaxSize;
        public const double AnimationDuration = 0.20; // Animation duration in seconds.
        /// <summary>
        /// MeasureNode also uses this as the per-unit heat factor for the extra node height when
        /// the heat map is on.
        /// </summary>
        public const double HorizontalSpacing = 50; // Horizontal spacing between node and child node.
        public const double VerticalSpacing = 10; // Vertical spacing between children nodes.
        /// <summary>
        /// Model-to-control map for every node control, root included; it is the only lookup
        /// FindNodeControl uses.
        /// </summary>
        private Dictionary<GraphNode, GraphNodeControl> m_Nodes;
        /// <summary>
        /// Model-to-control map for link controls, used by FindLinkControl to keep each GraphLink
        /// to a single control.
        /// </summary>
        private Dictionary<GraphLink, GraphLinkControl> m_Links;
        private int DebugNodes = 0;
        /// <summary>
        /// ShowLayoutDebugging draws nothing while this is 0, although the debug rectangles are
        /// always added to the canvas.
        /// </summary>
        private int DebugLayout = 0; // Layout extent shapes.
        private Rectangle m_TotalShape; // The whole rectangle of the selected node, including its children.
        private Rectangle m_ChildrenShape; // The roughly rectangle bounds of the children.
        private Rectangle m_LocationShape; // The location of the selected node only.
        private Rectangle m_CanvasShape; // The size of the total canvas area.

    }
}
