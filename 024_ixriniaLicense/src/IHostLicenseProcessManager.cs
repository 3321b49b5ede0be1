#nullable enable

using System.Threading.Tasks;

namespace ixrinia.License
{
    /// <summary>
    /// Host license process manager
    /// </summary>
    public interface IHostLicenseProcessManager
    {
        /// <summary>
        /// Starts licensing process
        /// </summary>
        /// <returns></returns>
        Task<IProcessHandle?> StartProcessAsync();

        /// <summary>
        /// Byt top level response process in an error state.
        /// </summary>
        /// <returns></returns>
        IProcessHandle? GetProcess();
    }
}
