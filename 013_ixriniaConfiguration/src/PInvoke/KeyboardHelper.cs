using System.Runtime.InteropServices;

namespace ixrinia.Configuration.PInvoke
{
    /// <summary>
    /// Keyboard queries of user32 (Windows only).
    /// </summary>
    public static class KeyboardHelper
    {
        /// <summary>
        /// typeFlag 0 gives the keyboard type, 1 the subtype and 2 the number of function keys.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetKeyboardType(int typeFlag);

        /// <summary>
        /// mapType 0 translates a virtual key into a scan code; 0 means there is none.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint MapVirtualKey(uint code, uint mapType);
    }
}
