namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Stored as int values 0 to 3, so existing numbers must not change.
    /// </summary>
    public enum MatchTypeOptions : int
    {
        Exactly     = 0,
        Leading     = 1,
        Trailing    = 2,
        Any         = 3,

        // Names callers use for the options above: which ends of the text are wildcards.
        Exact                   = Exactly,
        LeadingWildcardOnly     = Leading,
        TrailingWildcardOnly    = Trailing,
        CompleteWildcard        = Any
    }
}
