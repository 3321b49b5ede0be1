namespace ixrinia.Fields
{
    public enum Actions
    {
        /// <summary>
        /// Explicit numbers keep each action's stored or compared value fixed if members are
        /// reordered.
        /// </summary>
        OnDataFirstButton = 678,
        OnDataLastButton = 679,
        OnDataNextButton = 680,
        OnDataPrevButton = 681,
    }
}
