/*
 * Shows Material swatch colors in a ListBox template part and keeps SelectedBrush, SelectedColor
 * and a contrasting "on" color in step with each other. Picking a list item sets SelectedBrush,
 * whose callback sets SelectedColor. Setting SelectedColor directly instead creates a matching
 * brush and searches the swatches for the list index to select. UsePrimaryColors switches
 * ColorPalette between two static lists built once from MaterialSwatches: shade 5 of every swatch,
 * or shade 11 of each swatch whose shade 11 is not transparent. The Left and Right arrow keys step
 * the list selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_ColorItems", Type = typeof(ListBox))]
    public class MaterialColorPicker : System.Windows.Controls.Control
    {
        // Fields

        private static readonly List<Brush> s_PrimaryBrushes;
        /// <summary>
        /// Swatches with a transparent shade 11 are left out, so an index here can point to a
        /// different swatch than the same index in the primary list.
        /// </summary>
        private static readonly List<Brush> s_SecondaryBrushes;

        /// <summary>
        /// Null until the template is applied, or if "PART_ColorItems" is missing or is not a
        /// ListBox.
        /// </summary>
        private ListBox m_ColorListBox;

        // Dependency Properties

        public static readonly DependencyProperty ColorPaletteProperty;
        public static readonly DependencyProperty SelectedBrushProperty;
        public static readonly DependencyProperty SelectedOnBrushProperty;
        public static readonly DependencyProperty SelectedColorProperty;
        public static readonly DependencyProperty SelectedOnColorProperty;
        public static readonly DependencyProperty UsePrimaryColorsProperty;

        // Properties

        public List<Brush> ColorPalette
        {
            get => (List<Brush>)GetValue(ColorPaletteProperty);
            set => SetValue(ColorPaletteProperty, value);
        }

        /// <summary>
        /// Two-way by default, and assigned from the list selection. Its change callback drives
        /// SelectedColor.
        /// </summary>
        protected Brush SelectedBrush
        {
            get => (Brush)GetValue(SelectedBrushProperty);
            set => SetValue(SelectedBrushProperty, value);
        }

        private static void OnSelectedBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var picker = sender as MaterialColorPicker;
            if (picker != null)
            {
                // Only a SolidColorBrush passes its color on. Any other brush leaves SelectedColor
                // unchanged.
                if (args.NewValue is SolidColorBrush brush)
                {
                    picker.SelectedColor = brush.Color;
                }
            }
        }

        protected Brush SelectedOnBrush
        {
            get => (Brush)GetValue(SelectedOnBrushProperty);
            set => SetValue(SelectedOnBrushProperty, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        private static void OnSelectedColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var picker = sender as MaterialColorPicker;
            if (picker != null)
            {
                if (args.NewValue is Color color)
                {
                    // The contrasting color is derived from the new color and stored both as a
                    // Color and as a new SolidColorBrush.
                    picker.SelectedOnColor = global::ixrinia.Utilities.UI.Material.GetBestOnColor(picker.SelectedColor);
                    picker.SelectedOnBrush = new SolidColorBrush(picker.SelectedOnColor);

                    // When SelectedBrush is not a SolidColorBrush, the brush and the list
                    // selection are left as they are.
                    if (picker.SelectedBrush is SolidColorBrush selectedBrush)
                    {
                        // The colors are equal when the change came from a brush through
                        // OnSelectedBrushChanged, and then nothing more happens. They differ when
                        // SelectedColor was set directly.
                        if (selectedBrush.Color != color)
                        {
                            // This re-enters OnSelectedBrushChanged, which assigns the same color
                            // to SelectedColor. An equal value raises no change, so this callback
                            // is not entered again.
                            picker.SelectedBrush = new SolidColorBrush(color);
                            // Stays -1 when no swatch matches, and that value clears the ListBox
                            // selection.
                            int index = -1;
                            int position = 0;
                            foreach (var swatch in MaterialSwatches.Swatches)
                            {
                                // Uses the same filter as the static constructor, so position
                                // counts only the swatches present in the current palette.
                                bool listed = picker.UsePrimaryColors || swatch.Color(11) != Colors.Transparent;
                                // All 14 shades are compared, so a color matching any shade
                                // selects that swatch's entry.
                                for (int c = 0; c < 14; c++)
                                {
                                    if (listed && swatch.Color(c) == color)
                                    {
                                        index = position;
                                        // The break leaves only the inner loop. When several
                                        // swatches match, the position of the last one is kept.
                                        // Example: with UsePrimaryColors false and swatches A, B
                                        // (transparent shade 11) and C, a match in C gives index
                                        // 1.
                                        break;
                                    }
                                }
                                if (listed)
                                {
                                    position++;
                                }
                            }

                            // Before the template is applied, the index is computed but not
                            // applied.
                            if (picker.m_ColorListBox != null)
                            {
                                picker.m_ColorListBox.SelectedIndex = index;
                            }
                        }
                    }
                }
            }
        }

        public Color SelectedOnColor
        {
            get => (Color)GetValue(SelectedOnColorProperty);
            protected set => SetValue(SelectedOnColorProperty, value);
        }

        public bool UsePrimaryColors
        {
            get => (bool)GetValue(UsePrimaryColorsProperty);
            set => SetValue(UsePrimaryColorsProperty, value);
        }

        private static void OnUsePrimaryColorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var picker = sender as MaterialColorPicker;
            if (picker != null)
            {
                // Switches to one of the shared static lists; no new list is built.
                picker.ColorPalette = (bool)args.NewValue ? s_PrimaryBrushes : s_SecondaryBrushes;
            }
        }

        // Constructor

        static MaterialColorPicker()
        {
            ColorPaletteProperty = DependencyProperty.Register(
                                                "ColorPalette",
                                                typeof(List<Brush>),
                                                typeof(MaterialColorPicker),
                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

            // Defaults to White and binds two-way by default.
            SelectedBrushProperty = DependencyProperty.Register(
                                                "SelectedBrush",
                                                typeof(Brush),
                                                typeof(MaterialColorPicker),
                                                new FrameworkPropertyMetadata(
                                                    Brushes.White,
                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                    OnSelectedBrushChanged));

            SelectedOnBrushProperty = DependencyProperty.Register(
                                                "SelectedOnBrush",
                                                typeof(Brush),
                                                typeof(MaterialColorPicker),
                                                new FrameworkPropertyMetadata(Brushes.White));

            // Defaults to White. Because callbacks run only on change, the default never triggers
            // the swatch search.
            SelectedColorProperty = DependencyProperty.Register(
                                                "SelectedColor",
                                                typeof(Color),
                                                typeof(MaterialColorPicker),
                                                new FrameworkPropertyMetadata(
                                                    Colors.White,
                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                    OnSelectedColorChanged));

            SelectedOnColorProperty = DependencyProperty.Register(
                                                "SelectedOnColor",
                                                typeof(Color),
                                                typeof(MaterialColorPicker),
                                                new FrameworkPropertyMetadata(Colors.White));

            // Defaults to true. The callback does not run for the default, so the constructor sets
            // the matching palette itself.
            UsePrimaryColorsProperty = DependencyProperty.Register(
                                                "UsePrimaryColors",
                                                typeof(bool),
                                                typeof(MaterialColorPicker),
                                                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnUsePrimaryColorsChanged));

            s_PrimaryBrushes = new List<Brush>();
            foreach (var swatch in MaterialSwatches.Swatches)
            {
                // Shade 5 of every swatch.
                s_PrimaryBrushes.Add(swatch.Brush(5));
            }

            s_SecondaryBrushes = new List<Brush>();
            foreach (var swatch in MaterialSwatches.Swatches)
            {
                // Shade 11 is taken only from swatches where it is not transparent.
                if (swatch.Color(11) != Colors.Transparent)
                {
                    s_SecondaryBrushes.Add(swatch.Brush(11));
                }
            }
        }

        public MaterialColorPicker()
        {
            ColorPalette = s_PrimaryBrushes;
        }

        // Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Because of the "as" cast, a part of another type becomes null and gets no handler.
            m_ColorListBox = GetTemplateChild("PART_ColorItems") as ListBox;
            if (m_ColorListBox != null)
            {
                m_ColorListBox.SelectionChanged += OnColorSelectionChanged;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                {
                    // Moves left but never below index 0. With no selection (-1), Left does
                    // nothing.
                    if (m_ColorListBox.SelectedIndex > 0)
                    {
                        m_ColorListBox.SelectedIndex--;
                    }
                    // Marking the key handled in the preview phase keeps it from reaching the
                    // ListBox's own arrow-key handling.
                    e.Handled = true;
                    break;
                }
                case Key.Right:
                {
                    int count = m_ColorListBox.Items.Count;
                    // Moves right up to the last item. With no selection (-1), Right selects index
                    // 0.
                    if (m_ColorListBox.SelectedIndex < count - 1)
                    {
                        m_ColorListBox.SelectedIndex++;
                    }
                    e.Handled = true;
                    break;
                }
                default:
                {
                    base.OnPreviewKeyDown(e);
                    break;
                }
            }
        }

        // EventHandlers

        private void OnColorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A pure deselection adds no items, so SelectedBrush keeps its previous value.
            if (e.AddedItems.Count > 0)
            {
                // The selected item is cast to Brush, which then flows on to SelectedColor through
                // OnSelectedBrushChanged.
                SelectedBrush = (Brush)e.AddedItems[0];
            }
        }
    }
}
