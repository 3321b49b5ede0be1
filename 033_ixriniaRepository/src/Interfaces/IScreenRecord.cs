using ixrinia.Communications;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// The stored form of a screen: its screen ID, the saved presentation space and the compiled
    /// screen definition (fields and properties).
    /// </summary>
    public interface IScreenRecord
    {
        IScreenID ScreenID { get; }

        HostScreenData HostScreenData { get; }

        byte[] ScreenBuffer { get; }
    }
}
