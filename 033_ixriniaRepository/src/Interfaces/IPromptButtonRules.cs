namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// How prompt buttons beside entry fields look and which key they send.
    /// </summary>
    public interface IPromptButtonRules
    {
        string BuddyProperty { get; }
        int BuddyKey { get; }
        string BuddyValue { get; }
        string ButtonImage { get; }
        string ButtonCaption { get; }
    }
}
