namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Display names give the designer labels, while the implicit numbers from zero are what gets
    /// stored.
    /// </summary>
    public enum PictureColor : short
    {
        [Display(Name = "Automatic")]
        PicColorAutomatic,

        [Display(Name = "Grayscale")]
        PicColorGrayscale,

        [Display(Name = "Watermark")]
        PicColorWatermark,

        [Display(Name = "BlackAndWhite")]
        PicColorBlackAndWhite,
    }
}
