using ixrinia.Runtime;
using System;

namespace ixrinia.RuntimeClient.Interfaces
{
    /// <summary>
    /// A runtime client runs runnables, drives the debugger and raises events that the view layer
    /// answers by showing screens or closing the window.
    /// </summary>
    public interface IRuntimeClient
    {
        /// <summary>
        /// Gets the debugger associated with this runtime client.
        /// </summary>
        IDebugger Debugger { get; }

        /// <summary>
        /// Gets or sets whether to enter a debug session before running.
        /// </summary>
        bool IsDebuggingEnabled { get; set; }

        /// <summary>
        /// Gets whether the window has been closed.
        /// </summary>
        bool IsWindowClosed { get; }

        /// <summary>
        /// Gets the runtime environment.
        /// </summary>
        IRuntimeEnvironment RuntimeEnvironment { get; }

        /// <summary>
        /// Gets or sets whether the debugger should step into the run call.
        /// </summary>
        bool StepIntoOnLoad { get; set; }

        /// <summary>
        /// Gets or sets the runnable to use if no runnable is specified in Run().
        /// </summary>
        string UserRunnable { get; set; }

        /// <summary>
        /// Closes the runtime window.
        /// </summary>
        /// <returns>True if window successfully closed.</returns>
        bool CloseWindow();

        /// <summary>
        /// Runs a runnable.
        /// </summary>
        /// <param name="runnable">Runnable to be run.</param>
        /// <param name="stepInto">Whether a debug session should start.</param>
        void Run(string runnable, bool stepInto);

        /// <summary>
        /// Reloads the runtime settings.
        /// </summary>
        void ReloadSettings();

        /// <summary>
        /// Reloads the runnable's breakpoints.
        /// </summary>
        /// <param name="runnable">Runnable whose breakpoints should be reloaded.</param>
        void ReloadBreakPoints(string runnable);

        /// <summary>
        /// Event to signal the start of a run session.
        /// </summary>
        event EventHandler<RunnableEventArgs> RunnableStarted;

        /// <summary>
        /// Event to signal the end of a run session.
        /// </summary>
        event EventHandler<RunnableEventArgs> RunnableFinished;

        /// <summary>
        /// Event to show a regular screen.
        /// </summary>
        event EventHandler<ShowScreenEventArgs> ShowScreen;

        /// <summary>
        /// Event to show a host screen.
        /// </summary>
        event EventHandler<ShowHostScreenEventArgs> ShowHostScreen;

        /// <summary>
        /// Event to signal when the window is closed.
        /// </summary>
        event EventHandler<WindowClosedEventArgs> WindowClosed;
    }
}
