/*
 * Three picture quality modes, short values 0 to 2, each with a display name. Standard, None,
 * Default and Normal are Browsable(false) aliases of PicQualityAutomatic, 0, so each of them
 * selects the automatic mode, not a separate one.
 */
namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

    public enum PictureQuality : short
    {
        [Display(Name = "Automatic")]
        PicQualityAutomatic,

        [Display(Name = "High")]
        PicQualityHigh,

        [Display(Name = "Fast")]
        PicQualityFast,

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Standard = PicQualityAutomatic,
        [System.ComponentModel.Browsable(false)] None = PicQualityAutomatic,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Default = PicQualityAutomatic,
        [System.ComponentModel.Browsable(false)] Normal = PicQualityAutomatic
    }

}
