namespace ixrinia.Fields
{
    /// <summary>
    /// Three rows of three, so value divided by three gives the row and value modulo three gives
    /// the column, e.g. 5 is middle right.
    /// </summary>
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
        PicAlignBottomRight
    }
}
