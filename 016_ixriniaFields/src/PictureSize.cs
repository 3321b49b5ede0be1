/*
 * Four picture sizing modes as short values with display names, plus Browsable(false) aliases that
 * reuse them: 0 is PicSizeClip, Normal, Original, Clip and Default; 1 is PicSizeStretch, Stretch
 * and Stretched; 2 is PicSizeZoom, Zoom and Scaled; 3 is PicSizeTile, Tile and Centered. Any of
 * these names parses to its number.
 */
namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

    public enum PictureSize : short
    {
        [Display(Name = "Clip")]
        PicSizeClip,

        [Display(Name = "Stretch")]
        PicSizeStretch,

        [Display(Name = "Zoom")]
        PicSizeZoom,

        [Display(Name = "Tile")]
        PicSizeTile,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Normal = PicSizeClip,
        [System.ComponentModel.Browsable(false)] Original = PicSizeClip,
        [System.ComponentModel.Browsable(false)] Stretch = PicSizeStretch,
        [System.ComponentModel.Browsable(false)] Stretched = PicSizeStretch,
        [System.ComponentModel.Browsable(false)] Zoom = PicSizeZoom,
        [System.ComponentModel.Browsable(false)] Scaled = PicSizeZoom,
        [System.ComponentModel.Browsable(false)] Tile = PicSizeTile,
        [System.ComponentModel.Browsable(false)] Centered = PicSizeTile,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Clip = PicSizeClip,
        [System.ComponentModel.Browsable(false)] Default = PicSizeClip
    }
}
