/*
 * Contract for an object that decides window closing, with closing and closed events.
 */
using System;
using System.ComponentModel;

namespace ixrinia.Utilities.UI.MVVM
{
    public interface IWindowCloseCancelable
    {
        event EventHandler<WindowClosedEventArgs> WindowClosed;
        event EventHandler<CancelEventArgs> WindowClosing;
        bool IsWindowClosed { get; }
        bool CloseWindow();
    }
}
