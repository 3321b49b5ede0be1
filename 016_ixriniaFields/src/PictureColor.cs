/*
 * Four picture colour modes, short values 0 to 3, each with a DataAnnotations display name.
 * Automatical, Normal, Default and Standard all equal PicColorAutomatic, 0, so any of them parses
 * to the automatic mode; they are marked Browsable(false).
 */
namespace ixrinia.Fields
{
    using System.ComponentModel.DataAnnotations;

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

        // Other names of these values, as ixrinia.WpfControls (038) reads them.
        [System.ComponentModel.Browsable(false)] Automatical = PicColorAutomatic,
        [System.ComponentModel.Browsable(false)] Normal = PicColorAutomatic,

        // Names ixrinia.ApplicationContext (019) uses.
        [System.ComponentModel.Browsable(false)] Default = PicColorAutomatic,
        [System.ComponentModel.Browsable(false)] Standard = PicColorAutomatic
    }
}
