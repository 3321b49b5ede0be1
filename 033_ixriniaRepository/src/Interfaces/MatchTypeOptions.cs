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
        Any         = 3
    }
}
