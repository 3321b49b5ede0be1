namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Clip is zero and so is the default; tiling is further set by PictureTile.
    /// </summary>
    public enum PictureSize : short
    {
        [Display(Name = "Clip")]
        PicSizeClip,

        [Display(Name = "Stretch")]
        PicSizeStretch,

        [Display(Name = "Zoom")]
        PicSizeZoom,

        [Display(Name = "Tile")]
        PicSizeTile        
    }
}
