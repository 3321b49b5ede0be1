namespace ixrinia.Fields
{
    /// <summary>
    /// Normal is zero; the rest are drawn text effects.
    /// </summary>
    public enum TextStyle : short
    {
        TextNormal,
        TextEngrave,
        TextEmboss,
        TextShadow

    }


}
