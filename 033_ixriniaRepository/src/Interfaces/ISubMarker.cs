namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Text that marks more (or no more) subfile records, with the area it is searched in.
    /// </summary>
    public interface ISubMarker : ILocales
    {
        string Key { get; }
        string SearchString { get; }
        SearchTypeOptions SearchType { get; }
        MatchTypeOptions MatchType { get; }
        bool CaseSensitive { get; }
        bool LeadingWildCard { get; }
        bool TrailingWildCard { get; }
        bool EnablePageUp { get; }
        bool EnablePageDown { get; }

        int StartRow { get; }
        int StartRowType { get; }
        int EndRow { get; }
        int EndRowType { get; }
        bool IsAllRows { get; }
        bool IsSomeRows { get; }

        int StartColumn { get; }
        int StartColumnType { get; }
        int EndColumn { get; }
        int EndColumnType { get; }
        bool IsAllColumns { get; }
        bool IsSomeColumns { get; }
    }
}
