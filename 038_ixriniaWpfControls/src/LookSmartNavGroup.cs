/*
 * Shows a single navigation group and forwards user actions to ICommand properties through
 * EventHelper: left click, double click, mouse enter and leave, and file drops. When its
 * DataContext becomes a SmartNavGroupViewModel, it stores itself in that view model's Control
 * property, which gives the view model a reference back to the control. Drags that carry anything
 * other than files are refused during drag-over, and a drop hands the array of file paths to
 * DropCommand. Mouse enter and leave also switch the template between its MouseOver and Normal
 * visual states.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    #region usings
    using ixrinia.Utilities;
    #endregion



    #region LookSmartNavGroup
    /// <summary>
    /// This class represents a SmartNav group item.
    /// </summary>
    [TemplatePart(Name = "RootElement", Type = typeof(LookBorder))]
    [TemplatePart(Name = "PART_Canvas", Type = typeof(LookCanvas))]
    public class LookSmartNavGroup : Control
    {
        #region public methods
        /// <summary>
        /// A plain CLR property: setting it raises no change notification, and it cannot be the
        /// target of a binding.
        /// </summary>
        public string Header { get; set; }

        public LookSmartNavGroup()
        {
            this.DefaultStyleKey = typeof(LookSmartNavGroup);

            this.DataContextChanged += this.OnDataContextChanged;
            this.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.MouseDoubleClick += this.OnMouseDoubleClick;
            this.MouseEnter += OnMouseEnter;
            this.MouseLeave += OnMouseLeave;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the new DataContext is null or is not a SmartNavGroupViewModel, nothing is
            // stored.
            SmartNavGroupViewModel viewModel = this.DataContext as SmartNavGroupViewModel;
            if (viewModel != null)
            {
                viewModel.Control = this;
            }
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // Any drag without a file list shows the no-drop effect. Marking it handled stops the
            // base class and later handlers from changing that effect.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // File drags keep the default effect from the base handling.
            base.OnPreviewDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // Stays null when the drop carried no file list, and DropCommand then receives null as
            // its parameter. Dropping two files gives an array holding their two paths.
            string[] filePaths = null;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            }

            EventHelper.TriggerEventCommand(this, this.DropCommand, filePaths);
        }
        #endregion

        #region private methods
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Unlike LookSmartNav, this listens to the bubbling event, so a child that handles the
            // press keeps it from arriving here. ClickCount 1 keeps the second press of a double
            // click out of ClickCommand.
            if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
            {
                EventHelper.TriggerEventCommand(this, this.ClickCommand);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, this.DblClickCommand);
            }
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The visual state changes on every MouseEnter, even when EventHelper does not count
            // the event as coming from this control. Only the command depends on that check.
            VisualStateManager.GoToState(this, "MouseOver", true);
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, this.MouseEnterCommand);
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Returns to Normal with transitions, undoing the MouseOver state set on enter.
            VisualStateManager.GoToState(this, "Normal", true);
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, this.MouseExitCommand);
            }
        }
        #endregion

        #region properties
        #region ClickCommand
        /// <summary>
        /// Gets or sets the event command for the Click event.
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                return (ICommand)GetValue(ClickCommandProperty);
            }

            set
            {
                SetValue(ClickCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ClickCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(
            "ClickCommand",
            typeof(ICommand),
            typeof(LookSmartNavGroup),
            new System.Windows.UIPropertyMetadata(null));
        #endregion

        #region DblClickCommand
        /// <summary>
        /// Gets or sets the event command for the DblClick event.
        /// </summary>
        public ICommand DblClickCommand
        {
            get
            {
                return (ICommand)GetValue(DblClickCommandProperty);
            }

            set
            {
                SetValue(DblClickCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DblClickCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register(
            "DblClickCommand",
            typeof(ICommand),
            typeof(LookSmartNavGroup),
            new System.Windows.UIPropertyMetadata(null));
        #endregion

        #region DropCommand
        /// <summary>
        /// Gets or sets the event command for the Drop event.
        /// </summary>
        public ICommand DropCommand
        {
            get
            {
                return (ICommand)GetValue(DropCommandProperty);
            }

            set
            {
                SetValue(DropCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the DropCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register(
            "DropCommand",
            typeof(ICommand),
            typeof(LookSmartNavGroup),
            new System.Windows.UIPropertyMetadata(null));
        #endregion
        #region MouseEnterCommand
        /// <summary>
        /// Getx or sets the event command for the MouseEnter event.
        /// </summary>
        public ICommand MouseEnterCommand
        {
            get
            {
                return (ICommand)GetValue(MouseEnterCommandProperty);
            }

            set
            {
                SetValue(MouseEnterCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MouseEnterCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.Register(
            "MouseEnterCommand",
            typeof(ICommand),
            typeof(LookSmartNavGroup),
            new System.Windows.UIPropertyMetadata(null));
        #endregion

        #region MouseExitCommand
        /// <summary>
        /// Gets or sets the event command for the MouseExit event.
        /// </summary>
        public ICommand MouseExitCommand
        {
            get
            {
                return (ICommand)GetValue(MouseExitCommandProperty);
            }

            set
            {
                SetValue(MouseExitCommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the MouseExitCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseExitCommandProperty = DependencyProperty.Register(
            "MouseExitCommand",
            typeof(ICommand),
            typeof(LookSmartNavGroup),
            new System.Windows.UIPropertyMetadata(null));
        #endregion

        #endregion
    }
    #endregion
}
