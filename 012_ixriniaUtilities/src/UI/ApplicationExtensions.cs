/*
 * Reports whether any window of a WPF application is the foreground window, by comparing each
 * window's native handle with the one Win32Pinvoke.GetForegroundWindow returns.
 */
using System.Linq;
using System.Windows.Interop;

namespace ixrinia.Utilities.UI
{
    public static class ApplicationExtensions
    {
        public static bool IsActive(this System.Windows.Application application)
        {
            foreach (var wnd in application.Windows.OfType<System.Windows.Window>())
            {
                // Returns at the first foreground match, so an application with no windows yields
                // false.
                if (IsActive(wnd))
                {
                   return true;
                }
            }

            return false;
        }

        static bool IsActive(System.Windows.Window wnd)
        {
            if (wnd == null)
            {
                return false;
            }

            var activeWindow = Win32Pinvoke.GetForegroundWindow();
            return activeWindow == new WindowInteropHelper(wnd).Handle;
        }
    }
}
