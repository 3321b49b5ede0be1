using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace ixrinia.Controls
{
    /// <summary>
    /// A Popup that is not topmost: it stays over its own window but goes behind other
    /// applications' windows. Activate brings it to the front and gives its content the focus.
    /// </summary>
    public class NonTopmostPopup : Popup
    {
        private static readonly IntPtr HWND_TOP = IntPtr.Zero;
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_NOOWNERZORDER = 0x0200;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            var handle = Handle;
            if (handle != IntPtr.Zero)
                SetWindowPos(handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE | SWP_NOOWNERZORDER);
        }

        /// <summary>
        /// Brings the open popup to the top of the z-order and moves the focus into it.
        /// </summary>
        public void Activate()
        {
            if (!IsOpen || Child == null)
                return;

            var handle = Handle;
            if (handle != IntPtr.Zero)
                SetWindowPos(handle, HWND_TOP, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOOWNERZORDER);

            if (!Child.IsKeyboardFocusWithin)
                Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        private IntPtr Handle => Child != null && PresentationSource.FromVisual(Child) is HwndSource source ? source.Handle : IntPtr.Zero;
    }
}
