using ixrinia.Utilities;
using System;
using System.ComponentModel;

namespace ixrinia.Configuration
{
    /// <summary>Interface specification for Preferences objects that provide access to application preference settings.
    /// </summary>
    public interface IPreferenceSettings : INotifyPropertyChanged
    {
        /// <summary>Show a splash screen when the application starts?
        /// </summary>
        bool SplashScreen { get; set; }

        /// <summary>Show a connection dialog when the application starts?
        /// </summary>
        bool ConnectionDialog { get; set; }

        /// <summary>Show a text line for the quick help when pointing at a toolbar?
        /// </summary>
        bool HelpToolbars { get; set; }

        /// <summary>Show a text line for the quick help when pointing at a menu?
        /// </summary>
        bool HelpMenus { get; set; }

        /// <summary>Show a text line for the quick help when pointing at a function key icon?
        /// </summary>
        bool HelpFunctionKeys { get; set; }

        /// <summary>Sounds are enabled?
        /// </summary>
        bool Sounds { get; set; }

        /// <summary>Center main window on desktop?
        /// </summary>
        bool WindowCenterMain { get; set; }

        /// <summary>Center popup windows in main window or center popup windows on desktop?
        /// </summary>
        bool WindowCenterPopup { get; set; }

        /// <summary>Virtual key code of the key for closing tree views and popup windows.
        /// Zero means not in use.
        /// </summary>
        VirtualKey ClosePopup { get; set; }

        /// <summary>Ask for confirmation when a record is about to be deleted?
        /// </summary>
        bool ConfirmDelete { get; set; }

        /// <summary>Ask for confirmation when a process is about to be canceled?
        /// </summary>
        bool ConfirmCancel { get; set; }

        /// <summary>Ask for confirmation when the client connection is closed?
        /// </summary>
        bool ConfirmDisconnect { get; set; }

        /// <summary>Ask for confirmation when an application is stopped?
        /// </summary>
        bool ConfirmExit { get; set; }

        /// <summary>Use smart grid column options that automatically include all columns of a grid?
        /// </summary>
        bool SmartGridOption { get; set; }

        /// <summary>Automatically select a previously used command or other expression when the user clicks into an entry box?
        /// </summary>
        bool SmartCommandEntry { get; set; }

        /// <summary>Use smart combo boxes that automatically show a list of keywords or recently used values?
        /// </summary>
        bool SmartCombo { get; set; }

        /// <summary>Milliseconds to wait before a processing screen is displayed.
        /// </summary>
        int IntermediateWait { get; set; }

        /// <summary>If all data is received within the specified wait time the screen will be bypassed.
        /// </summary>
        /// <remarks>This only effects the view(s) generated from the view menu. This is independent of the row limit setting.</remarks>
        bool SuppressBrowseScreen { get; set; }

        /// <summary>Number of milliseconds between keep alive transmissions or null for no keep alives.
        /// </summary>
        TimeSpan? KeepAlive { get; set; }

        /// <summary>Required. 
        /// [Default: 3]
        /// A timeout error in the Access Method will cause the Client Workstation to initiate a reconnection process. 
        /// At user properties set the limit of attempts.
        /// 0 - Do not attempt to reconnect if the connection is lost.
        /// -1 - There is no limit to retry to reconnect the connection is lost. 
        /// n - Any num to limit attempts to reconnect.
        /// </summary>
        int TimeoutRetryLimit { get; set; }

        /// <summary>Skip the connection dialog at startup?
        /// </summary>
        bool HideConnectionDialog { get; set; }

        /// <summary>Hold back intermediate screens that differ only in highlighting?
        /// </summary>
        bool SuppressIntermediateScreen { get; }

        /// <summary>How long to wait for the next screen while the host is busy, and while it is idle.
        /// </summary>
        TimeSpan WaitForScreenDelayWhenBusy { get; set; }

        TimeSpan WaitForScreenDelayWhenIdle { get; set; }
    }
}
