/*
 * Extends the WPF Expander so that expanding and collapsing animate a Revealer from the control
 * template instead of switching at once. OnApplyTemplate finds PART_Button and PART_Revealer, maps
 * ExpandDirection to a reveal direction, shows the revealer fully if already expanded, and
 * subscribes to Expanded and Collapsed. Those handlers animate the revealer's PercentVisible from
 * its current value to 1 or 0 over 0.2 seconds. This class only stores the advanced-content and
 * header brush properties and never reads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ixrinia.Controls
{
    public class Expander : System.Windows.Controls.Expander
    {
        private ToggleButton m_Button;
        private Revealer m_Revealer;

        public static readonly DependencyProperty HasAdvancedButtonProperty = DependencyProperty.Register("HasAdvancedButton", typeof(bool), typeof(Expander), new PropertyMetadata(false));
        public static readonly DependencyProperty IsAdvancedExpandedProperty = DependencyProperty.Register("IsAdvancedExpanded", typeof(bool), typeof(Expander), new PropertyMetadata(false));
        public static readonly DependencyProperty AdvancedContentProperty = DependencyProperty.Register("AdvancedContent", typeof(UIElement), typeof(Expander), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderForegroundProperty = DependencyProperty.Register("HeaderForeground", typeof(Brush), typeof(Expander), new PropertyMetadata(null));
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(Expander), new PropertyMetadata(null));

        static Expander()
        {
            // The template in Themes/Generic.xaml holds PART_Button and PART_Revealer.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Expander), new FrameworkPropertyMetadata(typeof(Expander)));
        }

        public bool HasAdvancedButton
        {
            get => (bool)GetValue(HasAdvancedButtonProperty);
            set => SetValue(HasAdvancedButtonProperty, value);
        }

        public bool IsAdvancedExpanded
        {
            get => (bool)GetValue(IsAdvancedExpandedProperty);
            set => SetValue(IsAdvancedExpandedProperty, value);
        }

        public UIElement AdvancedContent
        {
            get => (UIElement)GetValue(AdvancedContentProperty);
            set => SetValue(AdvancedContentProperty, value);
        }

        public Brush HeaderForeground
        {
            get => (Brush)GetValue(HeaderForegroundProperty);
            set => SetValue(HeaderForegroundProperty, value);
        }

        public Brush HeaderBackground
        {
            get => (Brush)GetValue(HeaderBackgroundProperty);
            set => SetValue(HeaderBackgroundProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_Button = GetTemplateChild("PART_Button") as ToggleButton;
            m_Revealer = GetTemplateChild("PART_Revealer") as Revealer;

            if (m_Button != null && m_Revealer != null)
            {
                // Left maps to LeftToRight and Right to RightToLeft. Down, and any other value,
                // falls to TopToBottom.
                switch (ExpandDirection)
                {
                    case ExpandDirection.Left:
                        m_Revealer.Reveal = RevealMode.LeftToRight;
                        break;
                    case ExpandDirection.Right:
                        m_Revealer.Reveal = RevealMode.RightToLeft;
                        break;
                    case ExpandDirection.Up:
                        m_Revealer.Reveal = RevealMode.BottomToTop;
                        break;
                    default:
                        m_Revealer.Reveal = RevealMode.TopToBottom;
                        break;
                }

                // The initial state is set directly because Expanded is raised only when
                // IsExpanded later changes, so no animation would bring an already expanded
                // control to full visibility.
                if (IsExpanded)
                {
                    m_Revealer.PercentVisible = 1.0;
                }

                // Handlers are subscribed only when both parts were found, so the handlers can use
                // m_Revealer without checking for null.
                Expanded += OnExpanded;
                Collapsed += OnCollapsed;
            }
        }

        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded is a bubbling routed event, so a nested expander inside the content raises
            // it here too. This check keeps such events from animating this control.
            if (e.Source != this)
            {
                return;
            }

            var animation = new DoubleAnimation();
            // Starting from the current value lets a toggle during a running animation continue
            // from where it is instead of jumping to an end.
            animation.From = m_Revealer.PercentVisible;
            animation.To = 1.0;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            // A deceleration ratio of 1 makes the reveal start fast and slow to a stop.
            animation.DecelerationRatio = 1.0;

            // BeginAnimation replaces any animation already running on PercentVisible, so an
            // interrupted collapse is taken over by this one.
            m_Revealer.BeginAnimation(Revealer.PercentVisibleProperty, animation);
        }

        private void OnCollapsed(object sender, RoutedEventArgs e)
        {
            if (e.Source != this)
            {
                return;
            }

            var animation = new DoubleAnimation();
            animation.From = m_Revealer.PercentVisible;
            animation.To = 0.0;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            // An acceleration ratio of 1 makes the collapse start slowly and speed up, the mirror
            // of the expand animation.
            animation.AccelerationRatio = 1.0;

            m_Revealer.BeginAnimation(Revealer.PercentVisibleProperty, animation);
        }
    }
}
