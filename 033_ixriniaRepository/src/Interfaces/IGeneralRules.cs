namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// Solution-wide texts: description, icon, window captions and the local help file.
    /// </summary>
    public interface IGeneralRules
    {
        string Description { get; }
        string Icon { get; }
        string GraphicalCaption { get; }
        string EmulatorCaption { get; }
        string LocalHelp { get; }
    }
}
