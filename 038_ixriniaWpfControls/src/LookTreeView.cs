/*
 * Extends TreeView with a templated inner TreeView, PART_TreeView, that holds the items, and turns
 * user actions into bound ICommand properties. Presses and releases arrive through the outer
 * control's tunneling preview overrides: a release on a node records LastClickedNode and fires
 * NodeClickCommand, a double click fires NodeDoubleClickCommand and may begin in-place label
 * editing, and a drop passes file names to DropCommand. Label editing is deferred to the
 * dispatcher, switches the node into EditMode and drives the TextBox that appears until Enter,
 * Escape, a press outside it or lost focus ends the edit. After Loaded, vertical scrolling keeps
 * the two-way FirstVisibleNode pointing at the topmost visible node, and setting it scrolls a
 * top-level node into view.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Threading;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_TreeView", Type = typeof(TreeView))]
    public class LookTreeView : TreeView
    {
        #region Constructor
        public LookTreeView( )
        {
            DefaultStyleKey = typeof(LookTreeView);
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            // Scroll tracking is attached in OnLoaded, which needs m_TreeView already set by
            // OnApplyTemplate; if the part was missing then, no tracking is ever attached.
            Loaded += OnLoaded;
        }
        #endregion
        #region Dependency Properties
        public static readonly DependencyProperty AllowLabelEditProperty =
            DependencyProperty.Register("AllowLabelEdit", typeof(bool), typeof(LookTreeView),
                new PropertyMetadata(false));
        public bool AllowLabelEdit
        {
            get { return (bool)GetValue(AllowLabelEditProperty); }
            set { SetValue(AllowLabelEditProperty, value); }
        }
        /// <summary>
        /// Binds two-way by default: the scroll handler writes the topmost visible node here for
        /// the bound source, and a value written by the source is scrolled into view by the change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty FirstVisibleNodeProperty =
            DependencyProperty.Register("FirstVisibleNode", typeof(TreeViewNodeViewModel),
                                        typeof(LookTreeView),
                                        new FrameworkPropertyMetadata(null,
                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                        OnFirstVisibleNodePropertyChanged));
        public TreeViewNodeViewModel FirstVisibleNode
        {
            get { return (TreeViewNodeViewModel)GetValue(FirstVisibleNodeProperty); }
            set { SetValue(FirstVisibleNodeProperty, value); }
        }
        private static void OnFirstVisibleNodePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LookTreeView tv = sender as LookTreeView;
            if (tv != null && tv.m_TreeView != null)
            {
                // ContainerFromItem on the inner tree's generator only finds containers of
                // top-level items, so a nested node, or one whose container is not generated,
                // yields null and nothing scrolls. Values written by the scroll handler also pass
                // through here and call BringIntoView on an item that is already visible.
                TreeViewItem tvi = tv.m_TreeView.ItemContainerGenerator.ContainerFromItem(tv.FirstVisibleNode) as TreeViewItem;
                if (tvi != null)
                    tvi.BringIntoView();
            }
        }
        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(LookTreeView),
                new PropertyMetadata(false));
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }
        /// <summary>
        /// Written on each left-button release over a node, just before NodeClickCommand runs, so
        /// the command can read it.
        /// </summary>
        public static readonly DependencyProperty LastClickedNodeProperty =
            DependencyProperty.Register("LastClickedNode", typeof(TreeViewNodeViewModel),
                                        typeof(LookTreeView),
                                        new PropertyMetadata(null));
        public TreeViewNodeViewModel LastClickedNode
        {
            get { return (TreeViewNodeViewModel)GetValue(LastClickedNodeProperty); }
            set { SetValue(LastClickedNodeProperty, value ); }
        }
        
        #endregion
        #region Commands
        public static readonly DependencyProperty AfterLabelEditCommandProperty =
            DependencyProperty.Register("AfterLabelEditCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand AfterLabelEditCommand
        {
            get { return (ICommand)GetValue(AfterLabelEditCommandProperty); }
            set { SetValue(AfterLabelEditCommandProperty, value); }
        }
        public static readonly DependencyProperty BeforeLabelEditCommandProperty =
            DependencyProperty.Register("BeforeLabelEditCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand BeforeLabelEditCommand
        {
            get { return (ICommand)GetValue(BeforeLabelEditCommandProperty); }
            set { SetValue(BeforeLabelEditCommandProperty, value); }
        }
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }
        public static readonly DependencyProperty CollapseCommandProperty =
            DependencyProperty.Register("CollapseCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand CollapseCommand
        {
            get { return (ICommand)GetValue(CollapseCommandProperty); }
            set { SetValue(CollapseCommandProperty, value); }
        }
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register("DropCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }
        public static readonly DependencyProperty ExpandCommandProperty =
            DependencyProperty.Register("ExpandCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand ExpandCommand
        {
            get { return (ICommand)GetValue(ExpandCommandProperty); }
            set { SetValue(ExpandCommandProperty, value); }
        }
        public static readonly DependencyProperty GotFocusCommandProperty =
            DependencyProperty.Register("GotFocusCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand GotFocusCommand
        {
            get { return (ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }
        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register("LostFocusCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }
        public static readonly DependencyProperty NodeCheckCommandProperty =
            DependencyProperty.Register("NodeCheckCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand NodeCheckCommand
        {
            get { return (ICommand)GetValue(NodeCheckCommandProperty); }
            set { SetValue(NodeCheckCommandProperty, value); }
        }
        public static readonly DependencyProperty NodeClickCommandProperty =
            DependencyProperty.Register("NodeClickCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand NodeClickCommand
        {
            get { return (ICommand)GetValue(NodeClickCommandProperty); }
            set { SetValue(NodeClickCommandProperty, value); }
        }
        public static readonly DependencyProperty NodeDoubleClickCommandProperty =
            DependencyProperty.Register("NodeDoubleClickCommand",
                typeof(ICommand), typeof(LookTreeView),
                new UIPropertyMetadata(null));
        public ICommand NodeDoubleClickCommand
        {
            get { return (ICommand)GetValue(NodeDoubleClickCommandProperty); }
            set { SetValue(NodeDoubleClickCommandProperty, value); }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Call to enable the data view to respond to the model.
        /// </summary>
        public override void OnApplyTemplate( )
        {
            base.OnApplyTemplate();
            // The outer control is itself a TreeView, but the items, selection and scrolling used
            // below belong to this inner part; without it, focus redirection, first-visible
            // tracking and the FirstVisibleNode callback do nothing.
            m_TreeView = GetTemplateChild("PART_TreeView") as TreeView;
            if (m_TreeView != null)
            {
                m_TreeView.SelectedItemChanged += OnSelectedItemChanged;
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_TreeView != null)
            {
                // The first ScrollViewer found under the inner tree is the one tracked; if none is
                // found, FirstVisibleNode is never updated by scrolling.
                ScrollViewer sv = VisualHelper.FindVisualChild<ScrollViewer>(m_TreeView);
                if (sv != null)
                {
                    sv.ScrollChanged += OnScrollViewerScrollChanged;
                }
            }
        }
        /// <summary>
        /// A Drop occurred in the control.  Get the file names and run the command.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            string[] filenames = null;
            // Only a file drop yields names; any other data still runs DropCommand, with a null
            // parameter.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
            }
            EventHelper.TriggerEventCommand(this, DropCommand, filenames);
            // Marking the tunneling preview handled keeps the bubbling Drop from reaching ordinary
            // handlers below.
            e.Handled = true;   // We handled it
        }
        #endregion
        #region Event Processing
        /// <summary>
        /// The entire control is receiving or losing the focus.  Get the underlying treeview to receive it.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
                return;

            if ((bool)e.NewValue)
            {
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);

               // Focus that lands on this control itself or on the inner TreeView, rather than on
               // a node, is pushed down to a TreeViewItem; focus already on an item is left where
               // it is.
               if (IsKeyboardFocused || (m_TreeView != null && m_TreeView.IsKeyboardFocused))
                {
                    MoveFocusToTreeViewItem();
                }
            }
            else
            {
                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
            }
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Every press goes to EventHelper.HandleMouseDown, paired with
            // EventHelper.HandleMouseUp in the release handler, whose result marks a drag.
            EventHelper.HandleMouseDown(e);

            // Because this override tunnels from the outer control, e.OriginalSource is the
            // element hit inside the inner tree, and walking its parents up to this control finds
            // the node under the pointer.
            TreeViewItem tvi = VisualHelper.FindParent<TreeViewItem>(e.OriginalSource as DependencyObject, this);
            if (tvi != null && tvi.DataContext is TreeViewNodeViewModel && (e.ClickCount == 2))
            {
                ToggleButton buttonExpander = VisualHelper.FindParent<ToggleButton>(e.OriginalSource as DependencyObject, tvi);
                // A double click on the expander toggle is left unhandled so the toggle's own
                // expand and collapse still happen.
                if (buttonExpander != null && buttonExpander.Name == "Expander")
                {
                    // It is one of the expander's button.  It will handle expanding and collapsing.
                    return;
                }

                CommandTriggerResult res = new CommandTriggerResult();
                // The command receives a fresh CommandTriggerResult it may set IsCancelled on;
                // with no command bound, the result stays uncancelled and editing may still start.
                if (NodeDoubleClickCommand != null)
                    NodeDoubleClickCommand.Execute(res);
                if (!res.IsCancelled == true)
                {
                    // Check to see if we're doing an edit, which is driven off a double click.

                    // If the double-click originated on a TextBlock, i.e. the text portion of the control, then BeginEditing
                    TextBlock tb = e.OriginalSource as TextBlock;
                    // A hit on the node's text, either the TextBlock itself or an element inside
                    // one, starts editing; a double click on an icon or padding does not.
                    if ((tb == null) &&
                        (tvi != null))
                    {
                        tb = VisualHelper.FindParent<TextBlock>(e.OriginalSource as DependencyObject, tvi);
                    }
                    if (tb != null && AllowLabelEdit)
                    {
                        BeginEditing(tvi);
                    }
                }
                // Set even when the command cancelled, so the same press is not also processed as
                // an ordinary double click by the item.
                e.Handled = true;
            }
        }
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (EventHelper.HandleMouseUp(e))  // If its a drag & drop, return
                return;

            TreeViewItem tvi = VisualHelper.FindParent<TreeViewItem>(
                                                    e.OriginalSource as DependencyObject, this);
            if (tvi != null)
            {
                ToggleButton buttonExpander = VisualHelper.FindParent<ToggleButton>(e.OriginalSource as DependencyObject, tvi);
                if (buttonExpander != null && buttonExpander.Name == "Expander")
                {
                    // It is one of the expander's button.  It will handle expanding and collapsing.
                    return;
                }

                // Only nodes whose DataContext is a TreeViewNodeViewModel record LastClickedNode
                // and fire NodeClickCommand, which receives the TreeViewItem rather than the view
                // model.
                TreeViewNodeViewModel tnvm = tvi.DataContext as TreeViewNodeViewModel;
                if (tnvm != null)
                {
                    LastClickedNode = tnvm;
                    EventHelper.TriggerEventCommand(this, NodeClickCommand, tvi);
                }
            }
            // ClickCommand fires for any release that is not a drag and not on an expander,
            // including releases over empty space with no node.
            EventHelper.TriggerEventCommand(this, ClickCommand, null);
        }
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
        private void BeginEditing(TreeViewItem tvi)
        {
            if (!AllowLabelEdit)
                return;

            // An edit still open is ended as a commit, not a cancel, before the new one starts.
            if (m_EditTextBox != null)      // Must end previous edit.
                EndEditing();

            // Runs later on the dispatcher, after the current mouse handler returns. The TextBox
            // is looked up only after EditMode is set, so the node's template must show one by the
            // time this runs; if none is found, IsEditing stays false and no handlers are
            // attached.
            Action act = new Action(() =>
            {
                if (BeforeLabelEditCommand != null)
                    BeforeLabelEditCommand.Execute(tvi);

                TreeViewNodeViewModel tnvm = tvi.DataContext as TreeViewNodeViewModel;
                if (tnvm != null)
                {
                    tnvm.EditMode = true;
                    m_EditTextBox = VisualHelper.FindVisualChild<TextBox>(tvi);
                    if (m_EditTextBox != null)
                    {
                        // Saved so Escape can restore the label through EndEditing(true).
                        m_SavedText = tnvm.Text;
                        m_EditTextBox.LostFocus += OnTextBoxLostFocus;
                        m_EditTextBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
                        m_EditTextBox.PreviewMouseDown += OnTextBoxPreviewMouseDown;
                        Keyboard.Focus(m_EditTextBox);
                        // With all text selected, the first keystroke replaces the whole label.
                        m_EditTextBox.SelectAll();
                        IsEditing = true;
                    }
                }
            });
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
        }
        /// <summary>
        /// Enter, a press outside the box and lost focus call this as a commit; Escape passes
        /// cancel true, which first writes the saved text back into the TextBox.
        /// </summary>
        private void EndEditing(bool cancel = false)
        {
            if (m_EditTextBox != null)
            {
                if (cancel)
                    m_EditTextBox.Text = m_SavedText;
                m_EditTextBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
                m_EditTextBox.LostFocus -= OnTextBoxLostFocus;
                // Clearing the fields and IsEditing, and firing AfterLabelEditCommand, happen only
                // when the TextBox's DataContext is a TreeViewNodeViewModel.
                TreeViewNodeViewModel tnvm = m_EditTextBox.DataContext as TreeViewNodeViewModel;
                if (tnvm != null)
                {
                    tnvm.EditMode = false;
                    TreeViewItem tvi = VisualHelper.FindParent<TreeViewItem>(m_EditTextBox);
                    if (tvi != null)
                    {
                        // Focus returns to the node so arrow keys keep moving between nodes;
                        // LostFocus was detached above, so this move does not re-enter EndEditing.
                        Keyboard.Focus(tvi);
                    }
                    m_EditTextBox = null;
                    m_SavedText = null;
                    IsEditing = false;
                    EventHelper.TriggerEventCommand(this, AfterLabelEditCommand);
                }
            }
        }
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            EndEditing();
        }
        private void OnTextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press over the box itself is left alone so the user can place the caret; any other
            // press it receives commits the edit.
            if (m_EditTextBox != null && !m_EditTextBox.IsMouseOver)
                EndEditing();
        }
        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    EndEditing();
                    break;
                case Key.Escape:
                    EndEditing(true);
                    break;
            }
        }
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only vertical scrolling can change which node is topmost, so horizontal-only changes
            // are ignored.
            if (e.VerticalChange != 0)
            {
                ItemContainerGenerator ctnr = m_TreeView.ItemContainerGenerator;
                // Top-level items are tried in order and the first hit wins; if none is visible,
                // FirstVisibleNode keeps its old value. The foreach casts each item, so every
                // inner-tree item has to be a TreeViewNodeViewModel.
                foreach (TreeViewNodeViewModel item in m_TreeView.Items)
                {
                    TreeViewNodeViewModel node = RecursiveGetFirstVisible(ctnr, item);
                    if (node != null)
                    {
                        FirstVisibleNode = node;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first, pre-order search: a visible node is returned before its children, and
        /// children are searched only when the node itself fails. For example, with root A at y =
        /// -40 and its children A1 at -20 and A2 at 0, A and A1 fail and A2 is returned.
        /// </summary>
        private TreeViewNodeViewModel RecursiveGetFirstVisible(ItemContainerGenerator parentCtnr, TreeViewNodeViewModel node)
        {
            TreeViewItem tvi = parentCtnr.ContainerFromItem(node) as TreeViewItem;
            // A missing container also ends this branch, since no child containers can be found
            // beneath it.
            if (tvi == null)    // Not expanded.
                return null;

            if (IsVisibleToUser(tvi))
            {
                return node;
            }
            foreach (TreeViewNodeViewModel child in node.Children)
            {
                TreeViewNodeViewModel res = RecursiveGetFirstVisible(tvi.ItemContainerGenerator, child);
                if (res != null)
                    return res;
            }
            return null;
        }
        private bool IsVisibleToUser(TreeViewItem tvi)
        {
            // Hidden or collapsed items, including those inside a collapsed parent, fail here
            // before any geometry is computed.
            if (!tvi.IsVisible)
                return false;
            
            Point p = tvi.TranslatePoint(new Point(0.0, 0.0), m_TreeView);
            System.Windows.Rect visibleBounds = new Rect(0, 0, m_TreeView.ActualWidth, m_TreeView.ActualHeight);
            // Only the item's top-left corner is tested against the inner tree's bounds, edges
            // included: an item starting at y = 0 counts, while one whose top is cut off at y = -5
            // does not.
            return visibleBounds.Contains(p);
        }
        /// <summary>
        /// The user has clicked on a control.  Its parent has triggered a focus event on the control,
        /// but this control must also trigger a focus event.  If the TreeViewItem does not receive an event
        /// the user will not be able to cursor up and down from node to node.
        /// </summary>
        private void MoveFocusToTreeViewItem( )
        {
            if (m_TreeView != null)
            {
                // The SelectedItem fallback uses the inner tree's own generator, which only knows
                // top-level containers, so a selected nested node falls through to the first item.
                var focusedElement = FocusManager.GetFocusedElement(m_TreeView);
                if (focusedElement == null && m_TreeView.SelectedItem != null)
                {
                    // fallback to selected item, if possible
                    focusedElement = m_TreeView.ItemContainerGenerator.ContainerFromItem(m_TreeView.SelectedItem) as IInputElement;
                }
                if (focusedElement == null && m_TreeView.Items.Count > 0)
                {
                    // fallback to first item, if possible
                    focusedElement = m_TreeView.ItemContainerGenerator.ContainerFromItem(m_TreeView.Items[0]) as IInputElement;
                }
                if (focusedElement != null)
                {
                    Keyboard.Focus(focusedElement);
                }
            }
        }
        #endregion
        #region Data Members
        /// <summary>
        /// Inner tree from the template, or null when the part is missing; the scroll handler that
        /// uses it unguarded is attached only when it was present.
        /// </summary>
        TreeView m_TreeView;
        /// <summary>
        /// TextBox of the edit in progress; BeginEditing ends that edit first when this is not
        /// null.
        /// </summary>
        TextBox m_EditTextBox;
        /// <summary>
        /// Label text captured when the edit began, restored on Escape.
        /// </summary>
        string m_SavedText;
        #endregion
    }
}
