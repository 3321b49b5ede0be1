using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Controls
{
    /// <summary>
    /// Lets the user pick a colour from radio-button swatches in the template grid, and keeps the
    /// checked swatch in step with SelectedColor in both directions.
    /// </summary>
    public class ColorMaterialControl: Control
	{
		#region  DependencyProperties
        public LookColor SelectedColor
        {
            get => (LookColor)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }
        /// <summary>
        /// The default value is a new LookColor, and every change of value goes through
        /// SelectedColorPropertyChanged, which syncs the swatches and then raises
        /// SelectedColorChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(LookColor), typeof(ColorMaterialControl),
                new PropertyMetadata(new LookColor (), SelectedColorPropertyChanged));
        /// <summary>
        /// Bubbles, so a parent element can handle colour changes without a reference to this
        /// control.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<LookColor>), typeof(ColorMaterialControl));
        /// <summary>
        /// Swatch syncing only happens once a template has set m_Grid; before that, a change still
        /// raises the routed event.
        /// </summary>
        private static void SelectedColorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (ColorMaterialControl)sender;
            if (control.m_Grid != null)
            {
                var selectedColor = control.SelectedColor.ToMediaColor();
                // Walks the swatches in order; checked swatches that don't match and come before
                // the match are unchecked, and the loop stops at the first match.
                foreach (var child in control.m_Grid.Children)
                {
                    if (child is RadioButton swatchButton)
                    {
                        var buttonColorBrush = (SolidColorBrush)swatchButton.Background;
                        // Compares the whole Color, alpha included, so a colour that differs only
                        // in alpha from a swatch checks nothing.
                        if (buttonColorBrush != null && selectedColor.Equals(buttonColorBrush.Color))
                        {
                            swatchButton.IsChecked = true;
                            break;
                        }
                        else if (swatchButton.IsChecked == true)
                        {
                            swatchButton.IsChecked = false;
                        }
                    }
                }
            }

            // Old and new values come straight from the dependency property change, so handlers
            // see the LookColor values as stored.
            var arg = new RoutedPropertyChangedEventArgs<LookColor>((LookColor)e.OldValue, (LookColor)e.NewValue)
            {
                RoutedEvent = SelectedColorChangedEvent,
            };
            control.RaiseEvent(arg);

        }

        public event RoutedPropertyChangedEventHandler<LookColor> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }
        #endregion

        static ColorMaterialControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorMaterialControl), new FrameworkPropertyMetadata(typeof(ColorMaterialControl)));
        }
        /// <summary>
        /// The brush arrays are already allocated here because property initializers run before the
        /// constructor body; CreateBrushes only fills them.
        /// </summary>
        public ColorMaterialControl()
        {
            CreateBrushes();
        }
        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Stays null if the template has no Grid named PART_Grid, and then swatch syncing is
            // skipped both here and on later colour changes.
            m_Grid = (Grid)GetTemplateChild("PART_Grid");
            if (m_Grid != null)
            {
                var selectedColor = SelectedColor.ToMediaColor();
                // Ensures that only the first swatch matching the colour is checked, even if
                // several swatches share it; every later checked swatch is unchecked.
                var matched = false;
                foreach (var child in m_Grid.Children)
                {
                    if (child is RadioButton swatchButton)
                    {
                        // The current colour is synced before the handler is attached, so no
                        // Checked notification is raised for it.
                        if (!matched && swatchButton.Background is SolidColorBrush swatchBrush && selectedColor.Equals(swatchBrush.Color))
                        {
                            swatchButton.IsChecked = true;
                            matched = true;
                        }
                        else if (swatchButton.IsChecked == true)
                        {
                            swatchButton.IsChecked = false;
                        }
                        // Checking a swatch from now on writes its colour back to SelectedColor.
                        swatchButton.Checked += OnSwatchButtonChecked;
                    }
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Only swatches with a SolidColorBrush background change the selection; other senders or
        /// brushes are ignored.
        /// </summary>
        private void OnSwatchButtonChecked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            if ((button?.Background) is SolidColorBrush backgroundColorBrush)
            {
                // Rebuilds the colour from R, G and B only, so the brush's alpha is not carried
                // into SelectedColor.
                SelectedColor = new LookColor(backgroundColorBrush.Color.R, backgroundColorBrush.Color.G, backgroundColorBrush.Color.B);
            }
        }
        #endregion
        #region Data
        /// <summary>
        /// Index 3 of each seven-brush palette is the base colour; indices 0 to 2 step darker by
        /// 0.6, 0.4 and 0.2, and 4 to 6 step lighter by 0.2, 0.4 and 0.6.
        /// </summary>
        private void CreateBrushes()
        {
            PrimaryBrushes[0] = new SolidColorBrush(Material.DarkerColor(Material.PrimaryColor, 0.6));
            PrimaryBrushes[1] = new SolidColorBrush(Material.DarkerColor(Material.PrimaryColor, 0.4));
            PrimaryBrushes[2] = new SolidColorBrush(Material.DarkerColor(Material.PrimaryColor, 0.2));
            PrimaryBrushes[3] = new SolidColorBrush(Material.PrimaryColor);
            PrimaryBrushes[4] = new SolidColorBrush(Material.LighterColor(Material.PrimaryColor, 0.2));
            PrimaryBrushes[5] = new SolidColorBrush(Material.LighterColor(Material.PrimaryColor, 0.4));
            PrimaryBrushes[6] = new SolidColorBrush(Material.LighterColor(Material.PrimaryColor, 0.6));

            SecondaryBrushes[0] = new SolidColorBrush(Material.DarkerColor(Material.SecondaryColor, 0.6));
            SecondaryBrushes[1] = new SolidColorBrush(Material.DarkerColor(Material.SecondaryColor, 0.4));
            SecondaryBrushes[2] = new SolidColorBrush(Material.DarkerColor(Material.SecondaryColor, 0.2));
            SecondaryBrushes[3] = new SolidColorBrush(Material.SecondaryColor);
            SecondaryBrushes[4] = new SolidColorBrush(Material.LighterColor(Material.SecondaryColor, 0.2));
            SecondaryBrushes[5] = new SolidColorBrush(Material.LighterColor(Material.SecondaryColor, 0.4));
            SecondaryBrushes[6] = new SolidColorBrush(Material.LighterColor(Material.SecondaryColor, 0.6));

            // Four neutral brushes run from black through a lightened black and a darkened white
            // to white.
            OnColorBrushes[0] = new SolidColorBrush(Colors.Black);
            OnColorBrushes[1] = new SolidColorBrush(Material.LighterColor(Colors.Black, 0.2));
            OnColorBrushes[2] = new SolidColorBrush(Material.DarkerColor(Colors.White, 0.2));
            OnColorBrushes[3] = new SolidColorBrush(Colors.White);
        }


        /// <summary>
        /// The arrays are fixed in size and get-only, but their elements can still be replaced by
        /// any caller.
        /// </summary>
        public SolidColorBrush[] PrimaryBrushes { get; } = new SolidColorBrush[7];
        public SolidColorBrush[] SecondaryBrushes { get; } = new SolidColorBrush[7];
        public SolidColorBrush[] OnColorBrushes { get; } = new SolidColorBrush[4];

        /// <summary>
        /// Holds the grid found in the template; every loop that syncs swatches reads its children.
        /// </summary>
        private Grid m_Grid = null;   
        #endregion
    }
}
