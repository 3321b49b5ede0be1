namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Automatic is zero and so is the default for an unset value.
    /// </summary>
    public enum PictureQuality : short
    {
        [Display(Name = "Automatic")]
        PicQualityAutomatic,

        [Display(Name = "High")]
        PicQualityHigh,

        [Display(Name = "Fast")]
        PicQualityFast,
    }

}
