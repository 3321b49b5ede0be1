#nullable enable
namespace ixrinia.License
{
    /// <summary>
    /// IServerLocalLicense interface
    /// </summary>
    public interface IServerLocalLicense : ILocalLicense
    {
        /// <summary>
        /// ILicense thin clients
        /// </summary>
        int ThinClientAllowedSessions { get; }
    }
}
