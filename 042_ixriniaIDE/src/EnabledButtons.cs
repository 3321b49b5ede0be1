using System;

namespace ixrinia.IDE
{
    // Control which option the user should be able to select given the repository state.
    [Flags]
    public enum EnabledButtons
    {
        /// <summary>
        /// This is a flags enum, so Save | DontSave (3) enables both buttons.
        /// </summary>
        None = 0x0,
        Save = 0x1,
        DontSave = 0x2,
    }
}
