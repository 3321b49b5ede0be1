/*
 * Wraps a templated Slider so that its activity reaches bound ICommand properties instead of
 * events. The constructor hooks keyboard-focus changes of the whole control, while OnApplyTemplate
 * finds the Slider part named RootElement and hooks its value change, left-button press and double
 * click. Each handler hands the matching command to EventHelper.TriggerEventCommand. The only
 * state is the Slider reference, which stays null if the template has no such part; then only the
 * two focus commands can fire.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "RootElement", Type = typeof(Slider))]
    public class LookTrackBar : Control
    {
        #region Constructor
        public LookTrackBar( )
        {
            DefaultStyleKey = typeof(LookTrackBar);
            // Focus is hooked here rather than in OnApplyTemplate, so GotFocusCommand and
            // LostFocusCommand work even without a template part.
            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
        }
        #endregion
        #region Commands
        public static readonly DependencyProperty ChangeCommandProperty =
            DependencyProperty.Register("ChangeCommand",
                typeof(ICommand), typeof(LookTrackBar),
                new UIPropertyMetadata(null));
        public ICommand ChangeCommand
        {
            get { return (ICommand)GetValue(ChangeCommandProperty); }
            set { SetValue(ChangeCommandProperty, value); }
        }
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand",
                typeof(ICommand), typeof(LookTrackBar),
                new UIPropertyMetadata(null));
        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }
        public static readonly DependencyProperty DblClickCommandProperty =
            DependencyProperty.Register("DblClickCommand",
                typeof(ICommand), typeof(LookTrackBar),
                new UIPropertyMetadata(null));
        public ICommand DblClickCommand
        {
            get { return (ICommand)GetValue(DblClickCommandProperty); }
            set { SetValue(DblClickCommandProperty, value); }
        }
        public static readonly DependencyProperty GotFocusCommandProperty =
            DependencyProperty.Register("GotFocusCommand",
                typeof(ICommand), typeof(LookTrackBar),
                new UIPropertyMetadata(null));
        public ICommand GotFocusCommand
        {
            get { return (ICommand)GetValue(GotFocusCommandProperty); }
            set { SetValue(GotFocusCommandProperty, value); }
        }
        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register("LostFocusCommand",
                typeof(ICommand), typeof(LookTrackBar),
                new UIPropertyMetadata(null));
        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }
        #endregion
        #region Methods
        public override void OnApplyTemplate( )
        {
            base.OnApplyTemplate();
            // The as cast yields null for a missing part or one of another type, and the guard
            // below then leaves the three Slider commands unfired.
            m_Slider = GetTemplateChild("RootElement") as Slider;
            if (m_Slider != null)
            {
                m_Slider.ValueChanged += OnValueChanged;
                m_Slider.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                m_Slider.MouseDoubleClick += OnMouseDoubleClick;
            }
        }
        #endregion
        #region Event Processing
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // EventHelper.IgnoreFocusEvents is static, so while it is set, neither focus command
            // fires.
            if (EventHelper.IgnoreFocusEvents)
                return;

            // NewValue is true when focus has moved inside the control and false when it has left
            // it entirely.
            if ((bool)e.NewValue)
            {
                EventHelper.TriggerEventCommand(this, GotFocusCommand, null);
            }
            else
            {
                EventHelper.TriggerEventCommand(this, LostFocusCommand, null);
            }
        }
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ChangeCommand runs only for events that EventHelper.IsEventFrom accepts for this
            // control.
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, ChangeCommand);
            }
        }
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The second press of a double click has ClickCount 2, so it reaches DblClickCommand
            // through OnMouseDoubleClick without firing ClickCommand again.
            if (EventHelper.IsEventFrom(this, e) && e.ClickCount == 1)
            {
                EventHelper.TriggerEventCommand(this, ClickCommand);
            }
        }
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (EventHelper.IsEventFrom(this, e))
            {
                EventHelper.TriggerEventCommand(this, DblClickCommand);
            }
        }
        #endregion
        #region Data Members
        /// <summary>
        /// Set by OnApplyTemplate; null before that, or when the template has no RootElement
        /// Slider.
        /// </summary>
        Slider m_Slider;
        #endregion
    }
}
