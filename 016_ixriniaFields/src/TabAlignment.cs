namespace ixrinia.Fields
{

    using ixrinia.Objects;

    /// <summary>
    /// Left and right alignment are marked as supported only in the WPF skin.
    /// </summary>
    public enum TabAlignment : short
    {

        TabAlignTop,
        TabAlignBottom,

        [SupportedSkin(Skins.WPF)]
        TabAlignLeft,

        [SupportedSkin(Skins.WPF)]
        TabAlignRight

    }
}
