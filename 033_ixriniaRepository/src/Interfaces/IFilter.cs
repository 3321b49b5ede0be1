namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// A recognition filter: text searched for in an area of the screen, optionally replaced,
    /// and the field classes given to the matched field and its neighbours.
    /// </summary>
    public interface IFilter : ILocales
    {
        string Key { get; }

        string SearchString { get; }
        int SearchTypeInt { get; }
        string ReplaceString { get; }
        int ReplaceTypeInt { get; }
        bool CaseSensitive { get; }
        bool LeadingWildCard { get; }
        bool TrailingWildCard { get; }

        int StartRow { get; }
        int StartRowType { get; }
        int EndRow { get; }
        int EndRowType { get; }
        int StartColumn { get; }
        int StartColumnType { get; }
        int EndColumn { get; }
        int EndColumnType { get; }

        FieldClass ThisType { get; }
        bool IsIdentifyMatched { get; }
        FieldClass PreviousType { get; }
        bool IsPreviousPadding { get; }
        FieldClass NextType { get; }
        bool IsNextPadding { get; }
    }
}
