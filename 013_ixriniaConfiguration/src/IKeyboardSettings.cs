using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    public interface IKeyboardSettings
    {
        bool UseFieldExit { get; set; }

        short KeyOptions { get; set; }

        string CurrentKeyScheme { get; set; }

        string LastKeyScheme { get; set; }

        /// <summary>
        /// The key scheme named by CurrentKeyScheme.
        /// </summary>
        IKeyScheme AppliedKeyScheme { get; }

        /// <summary>
        /// The text of the key the solution's key maps put on a virtual key; null when none.
        /// </summary>
        string GetKeyMappedText(VirtualKey vKey);
    }
}
