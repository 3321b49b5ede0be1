/*
 * A templated label control that turns mouse, keyboard-focus and text-change events into bindable
 * ICommand properties. The constructor attaches the mouse and focus handlers. OnApplyTemplate
 * links the template's PART_TextBlock to ChangeCommand, so text changes are reported only after a
 * template with that part has been applied. Mouse enter and leave switch the visual state between
 * MouseOver and Normal, and they set the cursor. Click, double-click and mouse enter/exit commands
 * fire only when EventHelper.IsEventFrom accepts this control and the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    // Summary:
    //     Represents a label.
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(LookTextBlock))]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Pressed")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    public class LookLabel : Control
    {
        /// <summary>
        /// Null until OnApplyTemplate runs, and it stays null if the template has no
        /// PART_TextBlock.
        /// </summary>
        public LookTextBlock TextBlockElement { get; private set; }
        /// <summary>
        /// Defaults to false. It is read only in OnMouseEnter, where it decides whether the hand
        /// cursor is shown.
        /// </summary>
        public static readonly DependencyProperty IsHyperlinkProperty = DependencyProperty.Register(
            "IsHyperlink", typeof(bool), typeof(LookLabel),
            new UIPropertyMetadata(default(bool)));

        public bool IsHyperlink
        {
            get => (bool)GetValue(IsHyperlinkProperty);
            set => SetValue(IsHyperlinkProperty, value);
        }
        /// <summary>
        /// Defaults to false. When true, a left-button press gives this label keyboard focus before
        /// any click command is considered.
        /// </summary>
        public static readonly DependencyProperty TakeFocusOnClickProperty = DependencyProperty.Register(
            "TakeFocusOnClick", typeof(bool), typeof(LookLabel),
            new UIPropertyMetadata(default(bool)));

        public bool TakeFocusOnClick
        {
            get => (bool)GetValue(TakeFocusOnClickProperty);
            set => SetValue(TakeFocusOnClickProperty, value);
        }
        // Summary:
        //     Initializes a new instance of the ixrinia.WpfControls.LookLabel class.
        public LookLabel()
        {
            // Selects the style keyed by the LookLabel type. That style has to supply the
            // PART_TextBlock part that OnApplyTemplate looks up.
            DefaultStyleKey = typeof(LookLabel);
            // The handlers are attached once here and never detached, so they last as long as the
            // instance.
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            MouseDoubleClick += OnMouseDoubleClick;
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }
        /// <summary>
        /// Fired from the text block's TextChanged event. Without a PART_TextBlock in the template,
        /// this command never fires.
        /// </summary>
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register(
            "ChangeCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand ChangeCommand
        {
            get => (ICommand)GetValue(ChangeCommandProperty);
            set => SetValue(ChangeCommandProperty, value);
        }
        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(
            "ClickCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand ClickCommand
        {
            get => (ICommand)GetValue(ClickCommandProperty);
            set => SetValue(ClickCommandProperty, value);
        }
        public static readonly DependencyProperty DblClickCommandProperty = DependencyProperty.Register(
            "DblClickCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand DblClickCommand
        {
            get => (ICommand)GetValue(DblClickCommandProperty);
            set => SetValue(DblClickCommandProperty, value);
        }
        public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register(
            "GotFocusCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand GotFocusCommand
        {
            get => (ICommand)GetValue(GotFocusCommandProperty);
            set => SetValue(GotFocusCommandProperty, value);
        }
        public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register(
            "LostFocusCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand LostFocusCommand
        {
            get => (ICommand)GetValue(LostFocusCommandProperty);
            set => SetValue(LostFocusCommandProperty, value);
        }
        public static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.Register(
            "MouseEnterCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand MouseEnterCommand
        {
            get => (ICommand)GetValue(MouseEnterCommandProperty);
            set => SetValue(MouseEnterCommandProperty, value);
        }
        public static readonly DependencyProperty MouseExitCommandProperty = DependencyProperty.Register(
            "MouseExitCommand", typeof(ICommand), typeof(LookLabel),
            new UIPropertyMetadata(null));

        public ICommand MouseExitCommand
        {
            get => (ICommand)GetValue(MouseExitCommandProperty);
            set => SetValue(MouseExitCommandProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The explicit cast throws if a part with this name exists but is not a LookTextBlock.
            // If no such part exists, the property is null and text changes go unreported.
            TextBlockElement = (LookTextBlock)GetTemplateChild("PART_TextBlock");
            if (TextBlockElement != null)
            {
                TextBlockElement.TextChanged += OnTextChanged;
            }
        }

        /// <summary>
        /// IsKeyboardFocusWithin covers the label and its descendants. Moving focus between two
        /// children inside the label therefore fires neither command; only entering or leaving the
        /// whole subtree does.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While this global flag is set, the focus transition is dropped. It is not replayed
            // later, so the Got/Lost commands can fall out of step with the real focus state.
            if (EventHelper.IgnoreFocusEvents)
            {
                return;
            }

            if ((bool)e.NewValue == true)
            {
                this.TriggerEventCommand(GotFocusCommand);
            }
            else
            {
                this.TriggerEventCommand(LostFocusCommand);
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            this.TriggerEventCommand(ChangeCommand);
        }

        /// <summary>
        /// The preview (tunnelling) event reaches this handler before child elements see the press.
        /// Focus is taken before the source check, so a press on a child element still focuses the
        /// label.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (TakeFocusOnClick)
            {
                Keyboard.Focus(this);
            }

            if (EventHelper.IsEventFrom(this, e))
            {
                // The second press of a double-click arrives with ClickCount 2. For example, a
                // double-click fires ClickCommand on press 1 (ClickCount 1), skips press 2, and
                // then OnMouseDoubleClick fires DblClickCommand.
                if (e.ClickCount == 1)
                {
                    this.TriggerEventCommand(ClickCommand);
                }
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (EventHelper.IsEventFrom(this, e))
            {
                this.TriggerEventCommand(DblClickCommand);
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The visual state changes whatever the event source is. Only the command further down
            // is gated by the source check.
            VisualStateManager.GoToState(this, "MouseOver", true);

            if (IsHyperlink)
            {
                Cursor = Cursors.Hand;
            }

            if (EventHelper.IsEventFrom(this, e))
            {
                this.TriggerEventCommand(MouseEnterCommand);
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Setting Cursor here gives it a local value, which takes precedence over any cursor
            // set by a style. It is reset to Arrow on every leave, even when IsHyperlink is false.
            VisualStateManager.GoToState(this, "Normal", true);
            Cursor = Cursors.Arrow;

            if (EventHelper.IsEventFrom(this, e))
            {
                this.TriggerEventCommand(MouseExitCommand);
            }
        }
    }
}
