/*
 * Provides a control whose default style is keyed to its own type and whose template is expected
 * to supply four RepeatButton parts and the CommonStates visual states. It holds five ICommand
 * dependency properties, but the class itself invokes only the two focus commands. GotFocusCommand
 * fires when keyboard focus enters the control or any descendant, and LostFocusCommand fires when
 * focus leaves. BOFCommand, ChangeCommand and EOFCommand are only stored here, where bindings or
 * the template can reach them.
 */
using ixrinia.Objects;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_FirstButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_PrevButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_NextButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_LastButton", Type = typeof(RepeatButton))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class LookData : System.Windows.Controls.Control
    {
        public LookData()
        {
            // Makes WPF look up the implicit style registered for LookData instead of the base
            // Control style, so the template with the PART_ buttons comes from that resource.
            DefaultStyleKey = typeof(LookData);
            // Uses IsKeyboardFocusWithin rather than GotFocus, so moving focus between inner parts
            // such as the repeat buttons raises no event; only entering or leaving the whole
            // control does.
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }
        #region Properties
        /// <summary>
        /// Each command defaults to null and is handed to EventHelper.TriggerEventCommand as it
        /// stands when nothing is bound.
        /// </summary>
        public static readonly DependencyProperty BOFCommandProperty = DependencyProperty.Register("BOFCommand", typeof(ICommand), typeof(LookData), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ChangeCommandProperty = DependencyProperty.Register("ChangeCommand", typeof(ICommand), typeof(LookData), new UIPropertyMetadata(null));
        public static readonly DependencyProperty EOFCommandProperty = DependencyProperty.Register("EOFCommand", typeof(ICommand), typeof(LookData), new UIPropertyMetadata(null));
        public static readonly DependencyProperty GotFocusCommandProperty = DependencyProperty.Register("GotFocusCommand", typeof(ICommand), typeof(LookData), new UIPropertyMetadata(null));
        public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(LookData), new UIPropertyMetadata(null));

        public ICommand BOFCommand
        {
            get { return (ICommand)GetValue(BOFCommandProperty); }
            set { SetValue(BOFCommandProperty, value); }
        }

        public ICommand ChangeCommand
        {
            get { return (ICommand)GetValue(ChangeCommandProperty); }
            set { SetValue(ChangeCommandProperty, value); }
        }

        public ICommand EOFCommand
        {
            get { return (ICommand)GetValue(EOFCommandProperty); }
            set { SetValue(EOFCommandProperty, value); }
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
        #endregion

        #region Event handlers
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsKeyboardFocusWithin flag: true when focus has just entered the
            // subtree, false when it has just left. Both commands are triggered with this control
            // as the source and a null parameter.
            if ((bool)e.NewValue)
            {
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
            }
            else
            {
                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
            }
        }
        #endregion
    }
}
