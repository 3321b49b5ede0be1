/*
 * Eleven picture tiling modes, short values 0 to 10 with display names: 0 is texture tiling, 1 to
 * 4 name a single edge, and 5 to 10 name a pair of edges. All, None and Default are
 * Browsable(false) aliases of PicTileTexture, 0, so even None parses to texture tiling rather than
 * to a mode of its own.
 */
namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

    public enum PictureTile : short
    {
        [Display(Name = "Texture")]
        PicTileTexture,

        [Display(Name = "Left")]
        PicTileLeft,

        [Display(Name = "Right")]
        PicTileRight,

        [Display(Name = "Top")]
        PicTileTop,

        [Display(Name = "Bottom")]
        PicTileBottom,

        [Display(Name = "LeftAndRight")]
        PicTileLeftAndRight,

        [Display(Name = "TopAndBottom")]
        PicTileTopAndBottom,

        [Display(Name = "LeftAndTop")]
        PicTileLeftAndTop,

        [Display(Name = "LeftAndBottom")]
        PicTileLeftAndBottom,

        [Display(Name = "RightAndTop")]
        PicTileRightAndTop,

        [Display(Name = "RightAndBottom")]
        PicTileRightAndBottom,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] All = PicTileTexture,
        [System.ComponentModel.Browsable(false)] None = PicTileTexture,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Default = PicTileTexture
    }
}
