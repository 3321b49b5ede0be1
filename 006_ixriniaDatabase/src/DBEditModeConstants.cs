namespace ixrinia.Database
{
    /// <summary>
    /// Edit states. EditDelete is 4, not 3.
    /// </summary>
    public enum DBEditModeConstants
    {
        EditNone,
        EditInProgress,
        EditAdd,
        EditDelete = 4
    }
}
