#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// A licence granted by the host (IBM i licence management) through ixrinia.nlhlm, per
    /// connection, instead of a local licence file.
    /// </summary>
    public interface IHostLicense : ILicense
    {
    }
}
