/*
 * Hosts a form whose template supplies a LookCanvas client, and turns mouse, drag-and-drop and
 * focus events into bindable commands. A FormViewModel DataContext receives key presses and has
 * its ActiveControl updated as focus moves between child controls. LoadedCommand is handled once
 * after the control is loaded, whether it is bound before or after loading, and becomes eligible
 * again whenever DataContext changes. FindFocusElement walks the element tree to choose an element
 * for initial focus.
 */
using ixrinia.Objects;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "RootElement", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_Client", Type = typeof(LookCanvas))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class LookForm : System.Windows.Controls.Control
    {
        private Grid m_RootElement;

        /// <summary>
        /// These fields are assigned in the static constructor; LoadedCommandProperty is the only
        /// one registered with a change callback.
        /// </summary>
        public static readonly DependencyProperty ClientProperty;
        public static readonly DependencyProperty ClickCommandProperty;
        public static readonly DependencyProperty LoadedCommandProperty;
        public static readonly DependencyProperty DoubleClickCommandProperty;
        public static readonly DependencyProperty DropCommandProperty;
        public static readonly DependencyProperty GotFocusCommandProperty;
        public static readonly DependencyProperty LostFocusCommandProperty;
        public static readonly DependencyProperty ResizeCommandProperty;

        public LookCanvas Client
        {
            get { return (LookCanvas)GetValue(ClientProperty); }
            set { SetValue(ClientProperty, value); }
        }

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        /// <summary>
        /// True once LoadedCommand has been handled for the current DataContext;
        /// ExecuteLoadedCommand sets it and the DataContextChanged handler in the constructor
        /// clears it.
        /// </summary>
        private bool m_LoadedCommandExecuted;
        /// <summary>
        /// Fires when LoadedCommand is assigned or rebound, so a command that arrives after the
        /// Loaded event still runs at once.
        /// </summary>
        private static void OnLoadedCommandPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LookForm)?.ExecuteLoadedCommand();
        }
        public ICommand LoadedCommand
        {
            get { return (ICommand)GetValue(LoadedCommandProperty); }
            set { SetValue(LoadedCommandProperty, value); }
        }

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        public ICommand GotFocusCommand
        {
            get { return (ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }

        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }

        public ICommand ResizeCommand
        {
            get { return (ICommand)GetValue(ResizeCommandProperty); }
            set { SetValue(ResizeCommandProperty, value); }
        }

        static LookForm()
        {
            // AffectsParentMeasure means that replacing the client makes the parent measure this
            // form again.
            ClientProperty = DependencyProperty.Register("Client", typeof(LookCanvas), typeof(LookForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure));
            ClickCommandProperty = DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null));
            LoadedCommandProperty = DependencyProperty.Register("LoadedCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null, OnLoadedCommandPropertyChangedCallback));
            DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null));
            DropCommandProperty = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null));
            GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null));
            LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null));
            ResizeCommandProperty = DependencyProperty.Register("ResizeCommand", typeof(ICommand), typeof(LookForm), new UIPropertyMetadata(null));
            // The type-level DefaultStyleKey override and the assignment in the instance
            // constructor both point the style lookup at LookForm.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LookForm), new FrameworkPropertyMetadata(typeof(LookForm)));
        }

        public LookForm()
        {
            DefaultStyleKey = typeof(LookForm);

            DataContextChanged += (sender, args) =>
                                  {
                                      // 每当 DataContext 改变时，都重置 Loaded 命令状态
                                      m_LoadedCommandExecuted = false;
                                  };

            // These events bubble, so the handlers also see events that start in child controls;
            // where that matters, they check EventHelper.IsEventFrom or OriginalSource.
            KeyDown += OnKeyDown;
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseDoubleClick += OnMouseDoubleClick;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }
        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_RootElement = GetTemplateChild("RootElement") as Grid;
            // Client follows the template: it becomes null if the template has no PART_Client that
            // is a LookCanvas.
            Client = this.GetTemplateChild("PART_Client") as LookCanvas;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ExecuteLoadedCommand();
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // Only file drops are accepted. Any other data gets DragDropEffects.None and is marked
            // handled, so the base handler is skipped.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                base.OnPreviewDragOver(e);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            // files stays null when the data holds no file list, so DropCommand then receives a
            // null parameter.
            string[] files = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                files = (string[])e.Data.GetData(DataFormats.FileDrop);
            }

            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, DropCommand, files);
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 1 keeps the second press of a double click from raising ClickCommand
            // again; that press goes to DoubleClickCommand instead.
            if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
            {
                EventHelper.TriggerEventCommand(this, ClickCommand, null);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // MouseDoubleClick is raised for any button, so the right and middle buttons are
            // filtered out here.
            if (EventHelper.IsEventFrom(this, e) && e.ChangedButton == MouseButton.Left)
            {
                EventHelper.TriggerEventCommand(this, DoubleClickCommand, null);
            }
        }

        /// <summary>
        /// Key handling is delegated to the FormViewModel in DataContext; without one, keys are
        /// ignored here.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as FormViewModel)?.OnKeyDown(sender, e);
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }
            // GotFocus bubbles, so this runs whenever any descendant takes focus, and
            // GotFocusCommand fires each time before ActiveControl is considered. Without a
            // FormViewModel DataContext, nothing happens at all.
            FormViewModel form = DataContext as FormViewModel;
            if (form != null)
            {
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
                if (e.OriginalSource is System.Windows.Controls.Control sourceControl)
                {
                    ControlViewModel control = sourceControl.DataContext as ControlViewModel;
                    // If the field's metadata has a TakeFocusOnClick property, it must hold true
                    // for the control to become ActiveControl; null or false returns early and
                    // leaves ActiveControl as it was. Fields without that property, and controls
                    // with no Field, skip the check.
                    if (control?.Field != null
                        && ObjectMetaInfo.TryGetPropertyMetaInfo(control.Field, "TakeFocusOnClick", out PropertyMetaInfo propInfo))
                    {
                        object takeFocusOnClick = propInfo.GetValue(control.Field);
                        if (!((takeFocusOnClick != null) && ((bool)takeFocusOnClick)))
                        {
                            return;
                        }
                    }
                    // A focused Control whose DataContext is not a ControlViewModel leaves
                    // ActiveControl unchanged, while a focus source that is not a Control at all
                    // clears it below.
                    if (control != null)
                    {
                        form.ActiveControl = control;
                    }
                }
                else
                {
                    form.ActiveControl = null;
                }
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }
            EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
        }

        public override string ToString()
        {
            return Name;
        }

        private void ExecuteLoadedCommand()
        {
            // The command runs only when the form is loaded, has not yet run it for this
            // DataContext and has a command bound. A false CanExecute still marks the command as
            // handled, so it is not retried.
            if (IsLoaded && !m_LoadedCommandExecuted && LoadedCommand != null)
            {
                if (LoadedCommand.CanExecute(this))
                {
                    LoadedCommand.Execute(this);
                }
                m_LoadedCommandExecuted = true;
            }
            else
            {
                // Every other case, including after the command has run, keeps a single Loaded
                // subscription; removing before adding stops repeated calls from stacking
                // handlers, and a later Loaded calls back into this method.
                Loaded -= OnLoaded;
                Loaded += OnLoaded;
            }
        }

        /// <summary>
        /// Find focusable element from the visual child elements.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public IInputElement FindFocusElement(DependencyObject element)
        {
            // The recursive walk stores the first focusable element it meets and returns early on
            // a preferred match. For example, if a focusable Border comes before a TextBox with
            // IsTabStop, the TextBox is returned; the Border is returned only if no preferred
            // element exists.
            IInputElement firstFocusableElement = null;
            IInputElement controlWithIsTabStopTrue = FindFocusElement(element, ref firstFocusableElement);
            return controlWithIsTabStopTrue ?? firstFocusableElement;
        }

        private IInputElement FindFocusElement(DependencyObject element, ref IInputElement firstFocusableElement)
        {
            if (element is null)
            {
                return null;
            }
            // Get first focusable element
            if (element is IInputElement input && input.Focusable)
            {
                // This is written only once, by the first focusable element in search order,
                // whether or not that element is a Control; non-focusable elements are never
                // recorded, but their children are still searched.
                if (firstFocusableElement is null)
                {
                    firstFocusableElement = input;
                }

                // The element with IsTabStop is what we want.
                if (element is System.Windows.Controls.Control control)
                {
                    // A Control that is focusable but neither a tab stop nor a LookSubfile falls
                    // through, and the search continues into its children.
                    if (control.IsTabStop)
                    {
                        return control;
                    }
                    else if (control is LookSubfile)
                    {
                        // Subfile return itself to avoid focus on the child controls of itself.
                        return control;
                    }
                }
            }

            // Collect the child elements; children of a Panel are ordered by descending Z-index.
            List<DependencyObject> children;
            if (element is Panel panel)
            {
                // Panels use their Children collection, not the visual tree. Elements that are not
                // UIElements count as ZIndex 0, and OrderByDescending is stable, so ties keep
                // collection order. For example, children with ZIndex 0, 2 and 1 are searched in
                // the order 2, 1, 0.
                children = panel.Children.OfType<DependencyObject>().OrderByDescending(x => x is UIElement ? Panel.GetZIndex((UIElement)x) : 0).ToList();
            }
            else
            {
                // Every element that is not a Panel has its visual children searched in index
                // order.
                children = new List<DependencyObject>(VisualTreeHelper.GetChildrenCount(element));
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i ++)
                {
                    children.Add(VisualTreeHelper.GetChild(element, i));
                }
            }

            foreach (DependencyObject child in children)
            {
                // The search is depth first: the first preferred element found in a child's
                // subtree ends the whole search, so earlier children win over later ones.
                IInputElement focusControl = FindFocusElement(child, ref firstFocusableElement);
                if (focusControl != null)
                {
                    return focusControl;
                }
            }
            return null;
        }
        #endregion
    }
}
