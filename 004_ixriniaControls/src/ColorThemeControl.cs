/*
 * Presents a colour picker whose template holds swatch radio buttons in a grid part, keeping the
 * checked swatch in step with the SelectedColor dependency property. All instances share one
 * lazily created theme, which becomes their data context and loads the saved recent colours on
 * first use. Checking a swatch copies its DataContext colour into SelectedColor; every change to
 * SelectedColor re-syncs the swatches by comparing background brush colours and raises the
 * bubbling SelectedColorChanged routed event.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Drawing = System.Drawing;
namespace ixrinia.Controls
{
    public class ColorThemeControl : Control
    {
        Grid? m_Grid = null;
        static ColorTheme? s_CurrentTheme = null;

        public static ColorTheme? CurrentTheme
        {
            get
            {
                // s_CurrentTheme is assigned before LoadPreviousColors runs, so that method's own
                // read of CurrentTheme returns this instance instead of creating another.
                if (s_CurrentTheme == null)
                {
                    s_CurrentTheme = new StandardColorTheme();
                    s_CurrentTheme.LoadPreviousColors();
                }

                return s_CurrentTheme;
            }
        }

        public LookColor? SelectedColor
        {
            get
            {
                return (LookColor?)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        /// <summary>
        /// The default LookColor is created once and shared by every control until SelectedColor is
        /// set.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(LookColor), typeof(ColorThemeControl), new PropertyMetadata(new LookColor(), SelectedColorPropertyChanged));
        static private void SelectedColorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorThemeControl? sd = (ColorThemeControl?)sender;
            if (sd == null)
                return;

            // Before a template is applied m_Grid is null and only the routed event is raised.
            if (sd.m_Grid != null)
            {
                Color? bc = sd.SelectedColor?.ToMediaColor();
                foreach (Object? child in sd.m_Grid.Children)
                {
                    RadioButton? rb = child as RadioButton;
                    if (rb != null)
                    {
                        SolidColorBrush? b = (SolidColorBrush?)rb.Background;
                        // A null SelectedColor matches no swatch; the loop stops at the first
                        // match, so only checked buttons before it are cleared here.
                        if (b != null && bc.Equals(b.Color))
                        {
                            rb.IsChecked = true;
                            break;
                        }
                        if (rb.IsChecked != null && rb.IsChecked.Value == true)
                            rb.IsChecked = false;
                    }
                }
            }

            // Raised on every value change, carrying both the old and new colours.
            RoutedPropertyChangedEventArgs<LookColor?> eNew = new RoutedPropertyChangedEventArgs<LookColor?>((LookColor?)e.OldValue, (LookColor?)e.NewValue)
            {
                RoutedEvent = SelectedColorChangedEvent
            };
            sd.RaiseEvent(eNew);
        }

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<LookColor>), typeof(ColorThemeControl));
        public event RoutedPropertyChangedEventHandler<LookColor?> SelectedColorChanged
        {
            add
            {
                AddHandler(SelectedColorChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedColorChangedEvent, value);
            }
        }

        static ColorThemeControl()
        {
            // Points the default style lookup at this type so its theme template, and with it
            // PART_Grid, is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorThemeControl), new FrameworkPropertyMetadata(typeof(ColorThemeControl)));
        }

        public ColorThemeControl()
        {
            // Template bindings resolve against the shared theme's colour and brush arrays.
            DataContext = CurrentTheme;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Kept so later SelectedColor changes can re-sync the swatches; a template without
            // PART_Grid leaves both syncing and swatch clicks inactive.
            m_Grid = (Grid?)GetTemplateChild("PART_Grid");
            if (m_Grid != null)
            {
                // Each swatch's DataContext must be a LookColor or null; another type makes the
                // cast in the handler throw. The current colour is synced before the handler is
                // attached, so no Checked notification is raised for it.
                Color? bc = SelectedColor?.ToMediaColor();
                bool matched = false;
                foreach (Object? child in m_Grid.Children)
                {
                    RadioButton? rb = child as RadioButton;
                    if (rb != null)
                    {
                        if (!matched && rb.Background is SolidColorBrush b && bc.Equals(b.Color))
                        {
                            rb.IsChecked = true;
                            matched = true;
                        }
                        rb.Checked += OnSwatchButtonChecked;
                    }
                }
            }
        }

        private void OnSwatchButtonChecked(object? sender, RoutedEventArgs e)
        {
            // A swatch with no DataContext does nothing; setting SelectedColor runs
            // SelectedColorPropertyChanged, which re-syncs the grid and raises
            // SelectedColorChanged.
            LookColor? selectedColor = (LookColor?)((RadioButton?)sender)?.DataContext;
            if (selectedColor != null)
            {
                SelectedColor = selectedColor;
            }
        }
    }
}
