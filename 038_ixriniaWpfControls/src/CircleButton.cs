/*
 * Implements a round button whose template supplies an ellipse and a path. Pressing the button
 * plays a cloned "ClickAnimation" storyboard on the ellipse, and changing Rotation animates the
 * path's RotateTransform over 200 ms. The ellipse is resized whenever the control's size or
 * InnerBoxSize changes, so it still covers the inner box while the press animation enlarges it.
 * When HandlesClick is false, mouse down and up events are marked handled and raised again as
 * MouseDown or MouseUp on the templated or logical parent, instead of being processed by
 * ButtonBase. Template parts are looked up in OnApplyTemplate, and every method that uses them
 * skips its work while they are null.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ixrinia.WpfControls
{
    public class CircleButton : ButtonBase
    {
        // Fields

        private System.Windows.Shapes.Ellipse m_Ellipse;
        /// <summary>
        /// Template part "PART_Path". Rotation only takes effect when its RenderTransform is a
        /// RotateTransform.
        /// </summary>
        private System.Windows.Shapes.Path m_Path;
        /// <summary>
        /// Clone of the "ClickAnimation" resource that is currently running. It is replaced on each
        /// press and set back to null when the storyboard completes.
        /// </summary>
        private Storyboard m_ClickStoryboard;
        /// <summary>
        /// Last rotation storyboard, kept so the next rotation can stop it before starting its own.
        /// </summary>
        private Storyboard m_RotateStoryboard;

        // Dependency Properties

        public static readonly DependencyProperty HandlesClickProperty;
        public static readonly DependencyProperty HoverBrushProperty;
        public static readonly DependencyProperty PressedBrushProperty;
        /// <summary>
        /// Side of the inner box that the ellipse must cover, 16 by default. Any change resizes the
        /// ellipse.
        /// </summary>
        public static readonly DependencyProperty InnerBoxSizeProperty;
        /// <summary>
        /// Set to true when a press animation starts and back to false when that storyboard
        /// completes.
        /// </summary>
        public static readonly DependencyProperty IsAnimatingProperty;
        public static readonly DependencyProperty IsPressedOverrideProperty;
        public static readonly DependencyProperty PathDataProperty;
        /// <summary>
        /// Target angle of the path in degrees, 0 by default. Dependency property callbacks fire
        /// only on a change, so the default value never starts an animation.
        /// </summary>
        public static readonly DependencyProperty RotationProperty;

        // Properties

        public bool HandlesClick
        {
            get => (bool)GetValue(HandlesClickProperty);
            set => SetValue(HandlesClickProperty, value);
        }

        public Brush HoverBrush
        {
            get => (Brush)GetValue(HoverBrushProperty);
            set => SetValue(HoverBrushProperty, value);
        }

        public Brush PressedBrush
        {
            get => (Brush)GetValue(PressedBrushProperty);
            set => SetValue(PressedBrushProperty, value);
        }

        public double InnerBoxSize
        {
            get => (double)GetValue(InnerBoxSizeProperty);
            set => SetValue(InnerBoxSizeProperty, value);
        }

        /// <summary>
        /// Recomputes the ellipse geometry from the new InnerBoxSize.
        /// </summary>
        private static void InnerBoxSizePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is CircleButton c)
            {
                c.AdjustEllipseSize();
            }
        }

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            set => SetValue(IsAnimatingProperty, value);
        }

        public bool IsPressedOverride
        {
            get => (bool)GetValue(IsPressedOverrideProperty);
            set => SetValue(IsPressedOverrideProperty, value);
        }

        public Geometry PathData
        {
            get => (Geometry)GetValue(PathDataProperty);
            set => SetValue(PathDataProperty, value);
        }

        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        /// <summary>
        /// Starts the rotation animation toward the new angle.
        /// </summary>
        private static void RotationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is CircleButton c)
            {
                c.RotateImage((double)e.NewValue);
            }
        }

        // Constructor

        static CircleButton()
        {
            HandlesClickProperty = DependencyProperty.Register(
                                              "HandlesClick",
                                              typeof(bool),
                                              typeof(CircleButton),
                                              new FrameworkPropertyMetadata(true));

            HoverBrushProperty = DependencyProperty.Register(
                                              "HoverBrush",
                                              typeof(Brush),
                                              typeof(CircleButton),
                                              new FrameworkPropertyMetadata(Brushes.LightGray));

            PressedBrushProperty = DependencyProperty.Register(
                                              "PressedBrush",
                                              typeof(Brush),
                                              typeof(CircleButton),
                                              new FrameworkPropertyMetadata(Brushes.DarkGray));

            InnerBoxSizeProperty = DependencyProperty.Register(
                                                "InnerBoxSize",
                                                typeof(double),
                                                typeof(CircleButton),
                                                new FrameworkPropertyMetadata(16.0, InnerBoxSizePropertyChanged));

            IsAnimatingProperty = DependencyProperty.Register(
                                              "IsAnimating",
                                              typeof(bool),
                                              typeof(CircleButton),
                                              new FrameworkPropertyMetadata(false));

            IsPressedOverrideProperty = DependencyProperty.Register(
                                                    "IsPressedOverride",
                                                    typeof(bool),
                                                    typeof(CircleButton),
                                                    new FrameworkPropertyMetadata(false));

            PathDataProperty = DependencyProperty.Register(
                                              "PathData",
                                              typeof(Geometry),
                                              typeof(CircleButton),
                                              new FrameworkPropertyMetadata(null));

            RotationProperty = DependencyProperty.Register(
                                              "Rotation",
                                              typeof(double),
                                              typeof(CircleButton),
                                              new FrameworkPropertyMetadata(0.0, RotationPropertyChanged));

            // Override the default style key property for the CircleButton class, needed to define the default style of a custom control
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircleButton), new FrameworkPropertyMetadata(typeof(CircleButton)));
        }

        public CircleButton()
        {
            // A change in the control's size also resizes the ellipse.
            SizeChanged += OnSizeChanged;
        }

        // Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // These are direct casts, so a part of another type throws InvalidCastException. A
            // missing part leaves the field null.
            m_Ellipse = (System.Windows.Shapes.Ellipse)GetTemplateChild("PART_Ellipse");
            m_Path = (System.Windows.Shapes.Path)GetTemplateChild("PART_Path");
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (HandlesClick)
            {
                base.OnPreviewMouseUp(e);
            }
            else
            {
                RedirectMouseEventToParent(e);
            }
            // The press animation starts on every mouse-down, whichever branch handled the event.
            StartPressAnimation();
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (HandlesClick)
            {
                // Do not set 'Handled', it breaks the command chain of 'ButtonBase'
                base.OnPreviewMouseUp(e);
                return;
            }

            RedirectMouseEventToParent(e);
        }

        // EventHandlers

        private void OnClickStoryboardCompleted(object sender, EventArgs e)
        {
            // Stopping ends the clone's clock. Clearing the field lets the next press create a
            // fresh clone.
            if (m_ClickStoryboard != null)
            {
                m_ClickStoryboard.Stop();
                m_ClickStoryboard = null;
                IsAnimating = false;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustEllipseSize();
        }

        private void AdjustEllipseSize()
        {
            // Make the Ellipse large enough to fully cover the inner box
            double s = Math.Sqrt((InnerBoxSize * InnerBoxSize) * 2);
            // The diagonal of a square with side InnerBoxSize is side times the square root of 2.
            // With the default of 16 that is sqrt(512) ≈ 22.63, and times 1.3 about 29.42.
            s = s * 1.3; // needed to account for the scaling animation, which will create a temporary larger size
            if (m_Ellipse != null)
            {
                m_Ellipse.Width = s;
                m_Ellipse.Height = s;
                // Center it on the inner box (which is actually a circle), needed because Ellipse is larger now (see above)
                double m = InnerBoxSize - s;
                // With InnerBoxSize 16 and s ≈ 29.42, m ≈ -13.42, which gives a negative margin of
                // that size on all four sides.
                m_Ellipse.Margin = new Thickness(m);
            }
        }

        /// <remarks> Needed when 'HandlesClick' == false, because this Control disables Hit Testing and subsequent MouseEvents will be routed to the parent </remarks>
        private void RedirectMouseEventToParent(MouseButtonEventArgs e)
        {
            // Do not bubble-up
            e.Handled = true;
            // TemplatedParent is preferred, so a button inside another control's template reaches
            // that control. Otherwise the logical Parent is used. If neither is a UIElement,
            // nothing is raised.
            var parent = (TemplatedParent ?? Parent) as UIElement;
            if (parent != null)
            {
                // The new arguments copy the device, timestamp, button and stylus.
                // PreviewMouseDown becomes MouseDown, and every other routed event becomes
                // MouseUp.
                var eventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice)
                {
                    RoutedEvent = (e.RoutedEvent == PreviewMouseDownEvent ? MouseDownEvent : MouseUpEvent),
                };
                parent.RaiseEvent(eventArgs);
            }
        }

        private void RotateImage(double angle)
        {
            // Stops any rotation still running so that two animations never drive the angle at the
            // same time.
            m_RotateStoryboard?.Stop();
            if (m_Path?.RenderTransform is RotateTransform rotate)
            {
                var previousAngle = rotate.Angle;
                var targetAngle = angle;
                // Example: going from 270 to 0 animates 270→360, a 90° forward turn. The next
                // change then starts from 0 rather than 360, so 360→90 becomes 0→90.
                if (previousAngle == 360) // need to correct this, otherwise the rotation would take the longer path
                {
                    previousAngle = 0;
                }
                if (targetAngle == 0)
                {
                    targetAngle = 360; // see above
                }

                // Animates from the corrected current angle to the corrected target in 200 ms.
                var animation = new DoubleAnimation
                {
                    From = previousAngle,
                    To = targetAngle,
                    Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200)),
                };
                // HoldEnd keeps the path at the target angle after the animation finishes.
                m_RotateStoryboard = new Storyboard
                {
                    FillBehavior = FillBehavior.HoldEnd,
                };
                m_RotateStoryboard.Children.Add(animation);

                Storyboard.SetTarget(m_RotateStoryboard, m_Path);
                // "(0).(1)" resolves to RenderTransform, then to RotateTransform.Angle on the
                // path.
                Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)", UIElement.RenderTransformProperty, RotateTransform.AngleProperty));
                // SnapshotAndReplace takes over from any animation already on the angle, starting
                // at its current value. The storyboard is made controllable so the Stop call at
                // the start of the next rotation can act on it.
                m_RotateStoryboard.Begin(m_Path, HandoffBehavior.SnapshotAndReplace, true);
            }
        }

        private void StartPressAnimation()
        {
            if (m_Ellipse != null)
            {
                // A press that comes in quickly after another stops the previous clone and
                // restarts the animation.
                m_ClickStoryboard?.Stop();
                var sb = (Storyboard)TryFindResource("ClickAnimation");
                // The storyboard is cloned so that setting FillBehavior and attaching Completed do
                // not change the shared resource.
                m_ClickStoryboard = sb.Clone();
                // With FillBehavior.Stop, the ellipse returns to its base values once the
                // animation ends.
                m_ClickStoryboard.FillBehavior = FillBehavior.Stop;
                m_ClickStoryboard.Completed += OnClickStoryboardCompleted;

                // Compose layers this animation onto any that are running. Passing true makes it
                // controllable, so the Stop calls here and in the completion handler take effect.
                m_Ellipse.BeginStoryboard(m_ClickStoryboard, HandoffBehavior.Compose, true);
                IsAnimating = true;
            }
        }
    }
}
