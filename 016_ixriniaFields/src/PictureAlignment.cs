/*
 * Nine picture positions as short values 0 to 8, laid out row by row in a three-by-three grid: 0
 * to 2 along the top, 3 to 5 in the middle, 6 to 8 along the bottom. The later names are aliases
 * that reuse those numbers and are marked Browsable(false), so either spelling parses to the same
 * value.
 */
namespace ixrinia.Fields
{
    public enum PictureAlignment : short
    {
        PicAlignTopLeft,
        PicAlignTopCenter,
        PicAlignTopRight,

        PicAlignLeft,
        PicAlignCenter,
        PicAlignRight,

        PicAlignBottomLeft,
        PicAlignBottomCenter,
        PicAlignBottomRight,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] TopLeft = PicAlignTopLeft,
        [System.ComponentModel.Browsable(false)] TopCenter = PicAlignTopCenter,
        [System.ComponentModel.Browsable(false)] TopRight = PicAlignTopRight,
        [System.ComponentModel.Browsable(false)] MiddleLeft = PicAlignLeft,
        /// <summary>
        /// PicAlignCenter, 4, has two aliases: MiddleCenter and CenterCenter.
        /// </summary>
        [System.ComponentModel.Browsable(false)] MiddleCenter = PicAlignCenter,
        [System.ComponentModel.Browsable(false)] MiddleRight = PicAlignRight,
        [System.ComponentModel.Browsable(false)] BottomLeft = PicAlignBottomLeft,
        [System.ComponentModel.Browsable(false)] BottomCenter = PicAlignBottomCenter,
        [System.ComponentModel.Browsable(false)] BottomRight = PicAlignBottomRight,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] CenterCenter = PicAlignCenter
    }
}
