/*
 * Adjusts a FrameworkElement's LayoutTransform to imitate condensed text. When the element asks
 * for Condensed stretch but its font family lists only Normal-stretch faces, the element is
 * squeezed horizontally to 95 percent. When the family does list other stretches and is named in
 * FontsShownModeratelyNarrower, it is squeezed to 82 percent.
 */
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    public static class FontHelper
    {
        private static ScaleTransform SlightlyNarrowerTransform = new ScaleTransform(.95, 1);
        private static ScaleTransform ModeratelyNarrowerTransform = new ScaleTransform(.82, 1);
        private static string[] FontsShownModeratelyNarrower = new []
        {
            "Arial"
        };
        public static void SetFontStretchTransform(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }

            if (TextElement.GetFontStretch(element) == FontStretches.Condensed)
            {
                bool hasCondensedFace = false;
                FontFamily fontFamily = TextElement.GetFontFamily(element);
                foreach (FamilyTypeface face in fontFamily.FamilyTypefaces)
                {
                    // Any face whose stretch is not Normal counts here, whether narrower or wider.
                    if (face.Stretch != FontStretches.Normal)
                    {
                        hasCondensedFace = true;
                    }
                }

                if (!hasCondensedFace)
                {
                    element.LayoutTransform = SlightlyNarrowerTransform;
                    return;
                }

                if (FontsShownModeratelyNarrower.Any(f => f.Equals(fontFamily.Source, System.StringComparison.OrdinalIgnoreCase)))
                {
                    element.LayoutTransform = ModeratelyNarrowerTransform;
                    return;
                }
            }

            // Reached for any stretch other than Condensed, and for condensed families not in the
            // list, so a transform set by an earlier call is removed.
            if (element.LayoutTransform != null)
            {
                element.LayoutTransform = null;
            }
        }
    }
}
