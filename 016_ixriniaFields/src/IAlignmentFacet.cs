namespace ixrinia.Fields
{
    /// <summary>
    /// A field whose text is aligned left, centred or right.
    /// </summary>
    public interface IAlignmentFacet
    {
        SimpleAlignment Alignment { get; set; }
    }
}
