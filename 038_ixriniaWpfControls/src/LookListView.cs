namespace ixrinia.WpfControls
{
    // *******************************************************************************************
    // *******************************************************************************************
    // Much of the information in this file has been entered by hand.  If it is regenerated, the
    // handcrafted information will be lost.  This notice is repeated at the end of the file.
    // *******************************************************************************************
    // *******************************************************************************************
    /// <summary>
    /// Represents a list of data with the ability to set the look and feel and assign commands
    /// to actions taken
    /// </summary>
	[System.Windows.TemplatePart(Name = "RootElement", Type = typeof(System.Windows.Controls.ListView))]
    public class LookListView : System.Windows.Controls.Control
    {
        #region Members
        /// <summary>
        /// Set from the template part "RootElement" in OnApplyTemplate; stays null if the template
        /// has no such part, which OnLoaded, OnColumnHeaderClick and the FirstVisibleItem callback
        /// check for.
        /// </summary>
        private System.Windows.Controls.ListView m_ListView;
        /// <summary>
        /// Non-null only while a label edit is in progress; BeginEditing and EndEditing use it as
        /// the editing flag.
        /// </summary>
        private System.Windows.Controls.TextBox m_EditTextBox;
        /// <summary>
        /// Text of the item when editing began, written back to the edit box when Escape cancels
        /// the edit.
        /// </summary>
        private string m_SavedText;
        /// <summary>
        /// Set around the write to FirstVisibleItem made by scrolling, so the property callback
        /// does not scroll the list back to the item it just read.
        /// </summary>
        private bool m_IsScrolling;
        #endregion // Members

        #region Construction
        /// <summary>
        /// Handlers are attached here rather than in OnApplyTemplate so they are in place before a
        /// template is applied.
        /// </summary>
        public LookListView()
        {
            DefaultStyleKey = typeof(LookListView);

            Loaded += OnLoaded;            
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            // Preview lets the click be seen before the inner ListView or its items can handle it.
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }
        #endregion // Construction

        #region Public Properties
        /// <summary>
        /// Identifies the AllowLabelEdit dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AllowLabelEditProperty = System.Windows.DependencyProperty.Register("AllowLabelEdit", typeof(bool), typeof(LookListView), new System.Windows.PropertyMetadata(false));

        /// <summary>
        /// Identifies the FirstVisibleItem dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FirstVisibleItemProperty =
           System.Windows.DependencyProperty.Register("FirstVisibleItem", typeof(ListViewItemViewModel), typeof(LookListView),
           new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnFirstVisibleItemPropertyChanged)));

        /// <summary>
        /// Identifies the IsEditing dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsEditingProperty =
           System.Windows.DependencyProperty.Register("IsEditing", typeof(bool), typeof(LookListView),
               new System.Windows.PropertyMetadata(false));

        /// <summary>
        /// Identifies the LastClickedColumn dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LastClickedColumnProperty =
           System.Windows.DependencyProperty.Register("LastClickedColumn", typeof(object), typeof(LookListView),
               new System.Windows.PropertyMetadata(null));

        /// <summary>
        /// Identifies the LastClickedItem dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LastClickedItemProperty =
           System.Windows.DependencyProperty.Register("LastClickedItem", typeof(object), typeof(LookListView),
               new System.Windows.PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a flag indicating whether the owner of the control allows the user
        /// to edit fields with the control
        /// </summary>
        public bool AllowLabelEdit
        {
            get { return (bool)GetValue(AllowLabelEditProperty); }
            set { SetValue(AllowLabelEditProperty, value); }
        }

        /// <summary>
        /// Gets or sets the index of the first visible item within the list
        /// </summary>
		public ListViewItemViewModel FirstVisibleItem
        {
			get { return (ListViewItemViewModel)GetValue(FirstVisibleItemProperty); }
            set { SetValue(FirstVisibleItemProperty, value); }
        }

        /// <summary>
        /// Scrolls the inner list to a FirstVisibleItem set by the host. It does nothing before the
        /// template is applied, and nothing while the change comes from the control's own scroll
        /// tracking.
        /// </summary>
        static void OnFirstVisibleItemPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs args)
        {
			LookListView view = sender as LookListView;
			if ((view != null) && !view.m_IsScrolling )
            {
                // ScrollIntoView only brings the item into view and may leave it at the bottom
                // rather than the top, so scrolling can then write a different FirstVisibleItem
                // back.
                view.m_ListView?.ScrollIntoView(view.FirstVisibleItem);
            }
        }
        
        /// <summary>
        /// Gets or sets if the list view control is in editing mode
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

		/// <summary>
		/// Gets or sets the last column that was clicked or pressed
		/// </summary>
		public object LastClickedColumn
		{
			get { return GetValue(LastClickedColumnProperty); }
			set { SetValue(LastClickedColumnProperty, value); }
		}

		/// <summary>
		/// Gets or sets the last item that was clicked or pressed
		/// </summary>
		public object LastClickedItem
		{
			get { return GetValue(LastClickedItemProperty); }
			set { SetValue(LastClickedItemProperty, value); }
		}
        #endregion // Public Properties

        #region Interactions
        /// <summary>
        /// Identifies the AfterLabelEditCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AfterLabelEditCommandProperty =
           System.Windows.DependencyProperty.Register("AfterLabelEditCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the AfterLabelEditCommand property.  This command is fired immediately after
        /// edit completes and will serve as the primary save trigger at which the field can move the
        /// data into the list text for viewing until the next edit event occurs
        /// </summary>
        public System.Windows.Input.ICommand AfterLabelEditCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(AfterLabelEditCommandProperty); }
            set { SetValue(AfterLabelEditCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the BeforeLabelEditCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty BeforeLabelEditCommandProperty =
           System.Windows.DependencyProperty.Register("BeforeLabelEditCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the BeforeLabelEditCommand property.
        /// </summary>
        public System.Windows.Input.ICommand BeforeLabelEditCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(BeforeLabelEditCommandProperty); }
            set { SetValue(BeforeLabelEditCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the ClickCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ClickCommandProperty =
           System.Windows.DependencyProperty.Register("ClickCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ClickCommand property.  This command is fired when the list is clicked 
        /// if the item has not been clicked
        /// </summary>
        public System.Windows.Input.ICommand ClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the ColumnClickCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ColumnClickCommandProperty =
           System.Windows.DependencyProperty.Register("ColumnClickCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ColumnClickCommand property.  This command is fired when the column header
        /// is clicked allowing the user to sort the data presented or filter by column values
        /// </summary>
        public System.Windows.Input.ICommand ColumnClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ColumnClickCommandProperty); }
            set { SetValue(ColumnClickCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the DropCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DropCommandProperty =
           System.Windows.DependencyProperty.Register("DropCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the DropCommand property.  This command is fired when the user drags a file
        /// over the control and drops the list of files for evaluation by the host
        /// </summary>
        public System.Windows.Input.ICommand DropCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the GotFocusCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GotFocusCommandProperty =
           System.Windows.DependencyProperty.Register("GotFocusCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the GotFocusCommand property.  This command is fired when the control
        /// receives focus allowing it to update the host as appropriate
        /// </summary>
        public System.Windows.Input.ICommand GotFocusCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the ItemCheckCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemCheckCommandProperty =
           System.Windows.DependencyProperty.Register("ItemCheckCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ItemCheckCommand property.  This command is fired when the host checks
        /// or unchecks an item
        /// </summary>
        public System.Windows.Input.ICommand ItemCheckCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ItemCheckCommandProperty); }
            set { SetValue(ItemCheckCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the ItemClickCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemClickCommandProperty =
           System.Windows.DependencyProperty.Register("ItemClickCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ItemClickCommand property.  This command is fired when the host clicks
        /// an item
        /// </summary>
        public System.Windows.Input.ICommand ItemClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ItemClickCommandProperty); }
            set { SetValue(ItemClickCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the ItemDblClickCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemDblClickCommandProperty =
           System.Windows.DependencyProperty.Register("ItemDblClickCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ItemDblClickCommand property.  This command is fired when the host double
        /// clicks an item
        /// </summary>
        public System.Windows.Input.ICommand ItemDblClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ItemDblClickCommandProperty); }
            set { SetValue(ItemDblClickCommandProperty, value); }
        }

        /// <summary>
        /// Identifies the LostFocusCommand dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LostFocusCommandProperty =
           System.Windows.DependencyProperty.Register("LostFocusCommand", typeof(System.Windows.Input.ICommand), typeof(LookListView),
               new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the LostFocusCommand property.  This command is fired when the control
        /// gives up focus so the host can respond accordingly
        /// </summary>
        public System.Windows.Input.ICommand LostFocusCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }
        #endregion // Interactions

        #region Public Methods
        /// <summary>
        /// Finds the inner ListView and hooks selection and header clicks on it. A template without
        /// "RootElement" throws on the cast only if the part is of another type; if it is missing,
        /// the list stays null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

			m_ListView = (System.Windows.Controls.ListView)GetTemplateChild("RootElement");
            if ( m_ListView != null )
            {
                m_ListView.SelectionChanged += OnSelectionChanged;
                // Header clicks reach the list as routed ButtonBase.Click events;
                // OnColumnHeaderClick filters them down to GridViewColumnHeader sources.
                m_ListView.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent,
                    new System.Windows.RoutedEventHandler(OnColumnHeaderClick));
            }

            // Passes focus down when the outer control already held it before the template
            // existed; otherwise keystrokes would go to the outer control.
            if ( IsFocused )
            {
                System.Windows.Input.Keyboard.Focus(m_ListView);
            }
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Handled in the preview phase and always marked handled, so the inner ListView never sees
        /// drops. The command still fires when the data holds no files; its parameter is then null.
        /// </summary>
        protected override void OnPreviewDrop(System.Windows.DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            string[] fileList = null;
            if ( e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop) )
            {
                fileList = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            }
            EventHelper.TriggerEventCommand(this, DropCommand, fileList);
            e.Handled = true;
        }
        #endregion // Protected Methods

        #region Event Handling
        /// <summary>
        /// The ScrollViewer exists only after the template has been expanded into the visual tree,
        /// so it is looked up on Loaded and not in OnApplyTemplate.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if ( m_ListView != null )
            {
				System.Windows.Controls.ScrollViewer viewer = 
                    Utilities.UI.VisualHelper.FindVisualChild<System.Windows.Controls.ScrollViewer>(m_ListView);
                if ( viewer != null )
                {
                    // Loaded can fire more than once, for example when the control is re-parented,
                    // and each time adds another handler.
                    viewer.ScrollChanged += OnScrollViewerScrollChanged;
                }
            }
        }

        /// <summary>
        /// Reports the topmost visible row as FirstVisibleItem. Horizontal-only scrolling is
        /// ignored, and so is a change with no vertical movement.
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
			if ( e.VerticalChange != 0 )
            {
                System.Windows.Controls.ItemContainerGenerator itemContGenerator = m_ListView.ItemContainerGenerator;
				// The loop walks the items from the start. Items without a container, for example
				// rows virtualised off screen, return null and are skipped. The cast throws if an
				// item is not a ListViewItemViewModel.
				foreach ( ListViewItemViewModel viewModel in m_ListView.Items )
                {
					System.Windows.Controls.ListViewItem lvi = itemContGenerator.ContainerFromItem(viewModel) as System.Windows.Controls.ListViewItem;
                    if ( (lvi != null) && IsVisibleToUser(lvi) )
                    {
                        // The flag is cleared straight after the set, so only the callback that
                        // fires during this write is suppressed.
                        m_IsScrolling = true;
                        FirstVisibleItem = viewModel;
                        m_IsScrolling = false;
                        break;
                    }
                }
            }
        }

		/// <summary>
		/// An item counts as visible when its top-left corner falls inside the list bounds. A row
		/// scrolled partly above the top therefore does not count, and the next row is taken.
		/// </summary>
		private bool IsVisibleToUser(System.Windows.Controls.ListViewItem lvi)
        {
            if ( !lvi.IsVisible )
            {
                return false;
            }

			System.Windows.Point topLeft = lvi.TranslatePoint(new System.Windows.Point(), m_ListView);
			System.Windows.Rect viewRect = new System.Windows.Rect(0, 0, m_ListView.ActualWidth, m_ListView.ActualHeight);

            // Rect.Contains includes the edges, so a row whose top sits exactly at 0 counts as
            // visible.
            return viewRect.Contains(topLeft);
        }

        /// <summary>
        /// Fires for focus anywhere inside the control, including the edit box, so moving focus
        /// between inner elements does not raise LostFocusCommand.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if ( (bool)e.NewValue )
            {
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
            }
            else
            {
                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
            }
        }

        /// <summary>
        /// Runs for every left press in the control. A single click on a row raises
        /// ItemClickCommand and then ClickCommand; a click on empty space raises only ClickCommand.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(
            object sender,
			System.Windows.Input.MouseButtonEventArgs e)
        {
            // This assumes the template has been applied. If m_ListView is null, this line throws.
            if ( !m_ListView.IsKeyboardFocusWithin )
            {
                System.Windows.Input.Keyboard.Focus(m_ListView);
            }

            // Walks up from the element actually hit to its row. Clicks on headers or empty space
            // give no row and no view model.
            System.Windows.Controls.ListViewItem lvi = Utilities.UI.VisualHelper.FindParent<System.Windows.Controls.ListViewItem>(e.OriginalSource as System.Windows.DependencyObject);
            ListViewItemViewModel viewModel = lvi?.DataContext as ListViewItemViewModel;
            if ( viewModel != null )
            {
                // When a listview item is clicked, the 
                // LastClickedItem is set to that item as well.
                LastClickedItem = viewModel;

                // ClickCount is 2 only on the second press, so a double-click first raises
                // ItemClickCommand on the first press.
                if ( e.ClickCount == 2 )
                {
                    // When a listview item is double-clicked, 
                    // the event will be sent to the host via 
                    // the ItemDblClickCommand after which,
                    // label edit will begin
                    Dispatcher?.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, 
                        new System.Action(() =>
                        {
                            ItemDblClickCommand?.Execute(lvi);
                            if ( AllowLabelEdit )
                            {
                                BeginEditing(lvi);
                            }
                        }));

                    // Marks the second press handled so the inner list does not act on it;
                    // ClickCommand below still fires.
                    e.Handled = true;
                }
                else
                {
                    EventHelper.TriggerEventCommand(this, ItemClickCommand, null);
                }
            }

            EventHelper.TriggerEventCommand(this, ClickCommand, null);
        }

        /// <summary>
        /// Sets LastClickedColumn from the view model's ColumnHeaders, matched by the clicked
        /// column's position in the GridView. An index that is out of range, a missing GridView, or
        /// a non-ListViewViewModel DataContext leave it null, and ColumnClickCommand still fires.
        /// </summary>
        private void OnColumnHeaderClick(object sender, System.Windows.RoutedEventArgs e)
        {
			System.Windows.Controls.GridViewColumnHeader gvch = e.OriginalSource as System.Windows.Controls.GridViewColumnHeader;
            if ( gvch == null )
            {
                return;
            }

            int index = (m_ListView?.View as System.Windows.Controls.GridView)?.Columns.IndexOf(gvch.Column) ?? -1;
			ListViewColumnHeaderViewModel model = null;
			ListViewViewModel detailView = DataContext as ListViewViewModel;
            if ( (detailView != null) && (index >= 0) && (index < detailView.ColumnHeaders.Count) )
            {
				model = detailView.ColumnHeaders[index];
            }
            
            LastClickedColumn = model;
            EventHelper.TriggerEventCommand(this, ColumnClickCommand, null);
        }

        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }
        #endregion // Event Handling

        #region Private Methods
        /// <summary>
        /// Begin editing field of value on double click
        /// </summary>
        /// <param name="lvi">Reference to the list view item clicked
        /// by the user</param>
        private void BeginEditing(System.Windows.Controls.ListViewItem lvi)
        {
            // Checked again because the double-click action calls this after a delay, and
            // AllowLabelEdit may change in between.
            if ( !AllowLabelEdit )
            {
                return;
            }

            // Only one edit at a time; a pending edit is committed, not cancelled, before a new
            // one starts.
            if ( m_EditTextBox != null )
            {
                EndEditing();
            }

            BeforeLabelEditCommand?.Execute(lvi);

            ListViewItemViewModel viewModel = lvi.DataContext as ListViewItemViewModel;
            if ( viewModel != null )
            {
                // EditMode is set before the search because the TextBox is expected to appear
                // through the item template once EditMode is on. If no TextBox is found, EditMode
                // stays true and no edit is tracked.
                viewModel.EditMode = true;
                m_EditTextBox = Utilities.UI.VisualHelper.FindVisualChild<System.Windows.Controls.TextBox>(lvi);
                if ( m_EditTextBox != null )
                {
                    m_SavedText = viewModel.Text;
					m_EditTextBox.LostFocus += OnTextBoxLostFocus;
					m_EditTextBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
                    // This handler is never removed in EndEditing, so a TextBox reused for a later
                    // edit gets one more subscription each time.
                    m_EditTextBox.PreviewMouseDown += OnTextBoxPreviewMouseDown;

                    System.Windows.Input.Keyboard.Focus(m_EditTextBox);
                    IsEditing = true;
                }
            }
        }

        /// <summary>
        /// Closes out the edit box
        /// </summary>
        /// <param name="cancel">Flag indicating whether the edit action was canceled or 
        /// completed.  Defaults to completed</param>
        private void EndEditing(bool cancel = false)
        {
            if ( m_EditTextBox == null )
            {
                return;
            }

             if ( cancel )
            {
                m_EditTextBox.Text = m_SavedText;
            }

			// Unhooked before focus moves to the row, because otherwise the LostFocus caused by
			// that move would call EndEditing again.
			m_EditTextBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
			m_EditTextBox.LostFocus -= OnTextBoxLostFocus;
            ListViewItemViewModel viewModel = m_EditTextBox.DataContext as ListViewItemViewModel;
            if ( viewModel != null )
            {
                viewModel.EditMode = false;
                
                System.Windows.Controls.ListViewItem lvi = Utilities.UI.VisualHelper.FindParent<System.Windows.Controls.ListViewItem>(m_EditTextBox);
                if ( lvi != null )
                {
                    System.Windows.Input.Keyboard.Focus(lvi);
                }

                // Cleared only inside the view-model branch, so a box with another DataContext
                // stays tracked as the active edit.
                m_EditTextBox = null;
                m_SavedText = null;
                IsEditing = false;

                EventHelper.TriggerEventCommand(this, AfterLabelEditCommand, null);
            }
        }

        private void OnTextBoxLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            EndEditing();
        }

        /// <summary>
        /// A press inside the edit box that lands outside its visible area, such as on a child the
        /// mouse is not over, commits the edit.
        /// </summary>
        private void OnTextBoxPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ( (m_EditTextBox != null) && !m_EditTextBox.IsMouseOver )
            {
                EndEditing();
            }
        }

        private void OnTextBoxPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch ( e.Key )
            {
                case System.Windows.Input.Key.Return: 
                {
                    EndEditing();
                    break;
                }

				case System.Windows.Input.Key.Escape:
                {
                    EndEditing(true);
                    break;
                }
            }
        }
        #endregion // Private Methods
    }

    // *******************************************************************************************
    // *******************************************************************************************
    // The information above this notice was entered by hand.  If it is regenerated, the 
    // handcrafted information will be lost.
    // *******************************************************************************************
    // *******************************************************************************************
}
