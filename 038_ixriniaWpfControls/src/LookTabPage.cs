using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysWin=System.Windows;
using SysCtrl=System.Windows.Controls;
using SysPrim=System.Windows.Controls.Primitives;
using SysInput=System.Windows.Input;

using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class LookTabPage : Control
    {
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookTabPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DblClickCommandProperty =
            DependencyProperty.Register("DblClickCommand", typeof(ICommand), typeof(LookTabPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(LookTabPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseEnterCommandProperty =
            DependencyProperty.Register("MouseEnterCommand", typeof(ICommand), typeof(LookTabPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseExitCommandProperty =
            DependencyProperty.Register("MouseExitCommand", typeof(ICommand), typeof(LookTabPage), new UIPropertyMetadata(null));

        public LookTabPage()
        {
            DefaultStyleKey = typeof(LookTabPage);
            DataContextChanged += OnDataContextChanged;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            MouseDoubleClick += OnMouseDoubleClick;
        }

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public ICommand DblClickCommand
        {
            get { return (ICommand)GetValue(DblClickCommandProperty); }
            set { SetValue(DblClickCommandProperty, value); }
        }

        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        public ICommand MouseEnterCommand
        {
            get { return (ICommand)GetValue(MouseEnterCommandProperty); }
            set { SetValue(MouseEnterCommandProperty, value); }
        }

        public ICommand MouseExitCommand
        {
            get { return (ICommand)GetValue(MouseExitCommandProperty); }
            set { SetValue(MouseExitCommandProperty, value); }
        }

        public TextBlock HeaderTextBlockElement { get; private set; }

        #region Overrides

        /// <summary>
        /// Clears the header reference, then looks it up through the owning TabItem, since that
        /// item is not in this page's visual tree.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            HeaderTextBlockElement = null;

            // We need to find the TabItem that owns this TabPage, and grab
            // the textblock inside the tab item.  Unfortunately, in most cases
            // OnApplyTemplate is called before the tabitem's template is
            // applied, so the TextBlock won't be in the TabItem's VisualTree
            // yet. So we find the owning TabItem, then find the TextBlock.

            // Find our parent TabControl
            var parentTC = VisualHelper.FindParent<TabControl>(this, null);
            if (parentTC == null)
                return;

            // Find our parentTC's TabItem whose DataContext is this TabPage.
            // (Prior to TC becoming rewritten, this was a TabItem inside our visual tree
            // but now that it's rewritten, the tabitem is NO LONGER in our visual tree)
            foreach (var item in parentTC.Items)
            {
                var tabItem = (TabItem)parentTC.ItemContainerGenerator.ContainerFromItem(item);

                // Matching is by shared DataContext, so two tabs bound to the same object resolve
                // to the first one.
                if (tabItem?.DataContext == DataContext)
                {

                    // Hopefully it has it's template applied so we can find the PART_TextBlock child
                    HeaderTextBlockElement = VisualHelper.FindVisualChildByName(tabItem, "PART_TextBlock") as TextBlock;
                    break;
                }
            }

        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Apps want to add new pages in the designer, and we want the pages to
            // have a pointer to this tabpage control.
            if (DataContext is TabPageViewModel tabPageViewModel)
            {
                // Every change of DataContext re-points the view model at this control, which also
                // marks the page as built for the tab control's windowed-control scan.
                tabPageViewModel.Control = this;
            }
        }

        /// <summary>
        /// Only file drops are accepted; everything else shows no drop effect and stops here.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Prevent dragover for not file drops
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else
                base.OnPreviewDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // Fires only for drops aimed at this page itself; filenames stays null when the data
            // is not a file drop.
            if (EventHelper.IsEventFrom(this, e))
            {
                string[] filenames = null;
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                }

                EventHelper.TriggerEventCommand(this, DropCommand, filenames);
            }
        }
        #endregion


        #region Event Handlers
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The visual state changes even when the command is not fired, so hover feedback
            // follows the mouse over child elements too.
            VisualStateManager.GoToState(this, "MouseOver", true);

            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, MouseEnterCommand, null);
            }
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);

            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, MouseExitCommand, null);
            }
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Like the tab control, a single click only; the double-click handler raises its own
            // command.
            if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
            {
                EventHelper.TriggerEventCommand(this, ClickCommand, null);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Fire the DblClickCommand
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, DblClickCommand, null);
            }
        }
        #endregion
    }
}
