// Stand-in for SharpVectors.Renderers.Wpf.WpfDrawingSettings (SharpVectors package, not served
// here): only the settings ixrinia sets.
namespace SharpVectors.Renderers.Wpf
{
    public sealed class WpfDrawingSettings
    {
        /// <summary>
        /// Makes the drawing as large as the SVG's viewBox, even where nothing is drawn.
        /// </summary>
        public bool EnsureViewboxSize { get; set; }

        /// <summary>
        /// Kept for the caller; this reader needs no runtime assembly.
        /// </summary>
        public bool IncludeRuntime { get; set; } = true;

        /// <summary>
        /// Kept for the caller; this reader draws no text.
        /// </summary>
        public bool TextAsGeometry { get; set; }
    }
}
