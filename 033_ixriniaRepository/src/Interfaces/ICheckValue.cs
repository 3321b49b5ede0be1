namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// A pair of host values that make a field a check box.
    /// </summary>
    public interface ICheckValue : ILocales
    {
        string Key { get; }
        string CheckedChoice { get; }
        string UncheckedChoice { get; }
        bool DefaultForLocale { get; }
        bool CaseSensitive { get; }
    }
}
