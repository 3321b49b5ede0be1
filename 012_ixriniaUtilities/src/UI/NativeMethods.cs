/*
 * P/Invoke declarations for user32 functions that read and write a window's style value, get the
 * foreground window, and find the thread and process that own a window.
 */
using System;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities.UI
{
    internal static class NativeMethods
    {
        /// <summary>
        /// GWL_EXSTYLE indexes the extended style, and WS_EX_NOACTIVATE is its no-activate bit.
        /// </summary>
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("user32.dll",EntryPoint = "SetWindowLong")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll",EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", SetLastError = false, ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();
        
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);
    }

}
