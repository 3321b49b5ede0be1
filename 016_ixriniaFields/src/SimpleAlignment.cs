namespace ixrinia.Fields
{
    /// <summary>
    /// Values 4 and 6 are explicit numbers; they are not a run from zero.
    /// </summary>
    public enum SimpleAlignment : short
    {
        AlignLeft = 4,
        AlignRight = 6,
    }
}
