/*
 * Contract for an object tied to a window: it can ask for the window to close, veto closing
 * through CancelEventArgs, and report when it has closed.
 */
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities.UI;
using System;
using System.ComponentModel;

namespace ixrinia.RuntimeClient
{
    public interface IWindowCloseCancelable
    {
        event EventHandler RequestCloseWindow;

        event EventHandler<WindowClosedEventArgs> WindowClosed;

        bool IsWindowClosed { get; }

        DelegateCommand<CancelEventArgs> WindowClosingCommand { get; }

        bool CloseWindow();
    }
}
