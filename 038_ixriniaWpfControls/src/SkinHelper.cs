/*
 * Holds the app-wide skin name and attached properties that, from XAML, apply a per-skin Style or
 * set the global Material colors. A ClassicStyle or MaterialStyle value becomes the element's
 * Style only when it changes while the matching skin is current. The Skin in effect at that moment
 * decides, and changing Skin later does not restyle existing elements. The color properties store
 * Colors and forward each change to the shared Material settings.
 */
using System.Windows;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    public static class SkinHelper
    {
        public const string Classic = "Classic";
        public const string Material = "Material";

        /// <summary>
        /// Any string other than the two constants makes both IsClassic and IsMaterial false, so
        /// neither style property is applied.
        /// </summary>
        public static string Skin { get; set; } = Classic;

        public static bool IsClassic => Skin == Classic;

        public static bool IsMaterial => Skin == Material;

        public static readonly DependencyProperty ClassicStyleProperty = DependencyProperty.RegisterAttached(
            "ClassicStyle", typeof(Style), typeof(SkinHelper), new FrameworkPropertyMetadata(null, OnClassicStylePropertyChanged));

        public static Style GetClassicStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(ClassicStyleProperty);
        }

        public static void SetClassicStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(ClassicStyleProperty, value);
        }

        private static void OnClassicStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is FrameworkElement element && IsClassic)
            {
                // Replaces the element's local Style outright, overriding any Style set directly
                // on it.
                element.Style = (Style)e.NewValue;
            }
        }

        public static readonly DependencyProperty MaterialStyleProperty = DependencyProperty.RegisterAttached(
            "MaterialStyle", typeof(Style), typeof(SkinHelper), new FrameworkPropertyMetadata(null, OnMaterialStylePropertyChanged));

        public static Style GetMaterialStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(MaterialStyleProperty);
        }

        public static void SetMaterialStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(MaterialStyleProperty, value);
        }

        private static void OnMaterialStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is FrameworkElement element && IsMaterial)
            {
                element.Style = (Style)e.NewValue;
            }
        }

        /// <summary>
        /// The metadata type is Color, and the accessors convert to and from string, so only Color
        /// values reach the callback.
        /// </summary>
        public static readonly DependencyProperty MaterialPrimaryColorProperty = DependencyProperty.RegisterAttached(
            "MaterialPrimaryColor", typeof(System.Windows.Media.Color), typeof(SkinHelper), new FrameworkPropertyMetadata(System.Windows.Media.Colors.White, OnMaterialPrimaryColorPropertyChanged));

        /// <summary>
        /// Color.ToString gives "#AARRGGBB", so the default White reads back as "#FFFFFFFF".
        /// </summary>
        public static string GetMaterialPrimaryColor(DependencyObject obj)
        {
            return ((System.Windows.Media.Color)obj.GetValue(MaterialPrimaryColorProperty)).ToString();
        }

        /// <summary>
        /// ColorConverter accepts strings such as "Red" or "#FF2196F3"; an unrecognized string
        /// throws FormatException before anything is stored.
        /// </summary>
        public static void SetMaterialPrimaryColor(DependencyObject obj, string value)
        {
            obj.SetValue(MaterialPrimaryColorProperty, (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value));
        }

        /// <summary>
        /// The last element whose value changes sets the shared primary color. Setting White, the
        /// default, on a fresh element raises no change and leaves Material.PrimaryColor alone.
        /// </summary>
        private static void OnMaterialPrimaryColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is System.Windows.Media.Color color)
            {
                ixrinia.Utilities.UI.Material.PrimaryColor = color;
            }
        }

        public static readonly DependencyProperty MaterialSecondaryColorProperty = DependencyProperty.RegisterAttached(
            "MaterialSecondaryColor", typeof(System.Windows.Media.Color), typeof(SkinHelper), new FrameworkPropertyMetadata(System.Windows.Media.Colors.White, OnMaterialSecondaryColorPropertyChanged));

        public static string GetMaterialSecondaryColor(DependencyObject obj)
        {
            return ((System.Windows.Media.Color)obj.GetValue(MaterialSecondaryColorProperty)).ToString();
        }

        public static void SetMaterialSecondaryColor(DependencyObject obj, string value)
        {
            obj.SetValue(MaterialSecondaryColorProperty, (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value));
        }

        /// <summary>
        /// Behaves like the primary color callback, but updates Material.SecondaryColor.
        /// </summary>
        private static void OnMaterialSecondaryColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is System.Windows.Media.Color color)
            {
                ixrinia.Utilities.UI.Material.SecondaryColor = color;
            }
        }
    }
}
