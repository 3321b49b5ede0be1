/*
 * Keeps two process-wide text measuring services: a fixed default built once by the static
 * constructor, and a replaceable current one that starts as that default. Setting Current
 * redirects every later reader, while Default stays put for restoring.
 */
using ixrinia.Common;

namespace ixrinia.Utilities.Fonts
{
    /// <summary>
    /// Provisional source of text extent service lookup using a registered extent lookup service
    /// </summary>
    public partial class TextExtent : ITextExtent
    {
        static ITextExtent s_DefaultTextExtent;
        static ITextExtent s_CurrentTextExtent;
        static TextExtent()
        {
            s_DefaultTextExtent = new TextExtent();
            s_CurrentTextExtent = s_DefaultTextExtent;
        }

        public static ITextExtent Default
        {
            get
            {
                return s_DefaultTextExtent;
            }
        }

        public static ITextExtent Current
        {
            get
            {
                return s_CurrentTextExtent;
            }
            set
            {
                // Stored without checks, so null is kept as given.
                s_CurrentTextExtent = value;
            }
        }
    }
}
