/*
 * Declares the script System object that actions and sessions call, as window, screen, timing,
 * launch, keystroke, SQL, trace and sound operations plus one event, so callers depend on this
 * contract rather than on SystemObject itself.
 */
using System;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The script "System" object as the actions and sessions call it. <see cref="SystemObject"/>
    /// is the implementation.
    /// </summary>
    public interface ISystemObject
    {
        event EventHandler<ExternalEventArgs> ExternalEvent;

        /// <summary>
        /// Both parameters are optional, so a call with no arguments passes an empty app name and
        /// an iWait of -1.
        /// </summary>
        void AppActivate(string app = "", int iWait = -1);
        string CaptureScreen(string filePath);
        ulong GetTickCount();
        void Maximize(string app);
        void Minimize(string app);
        void MoveSize(string app, int x, int y, int iWidth, int iHeight);
        void OpenHelp(string filename, int iCommand, int iContext);
        /// <summary>
        /// A call that omits the bookmark passes an empty string for it.
        /// </summary>
        void OpenHyperlink(string url, string bookmark = "");
        void PlaySound(int iSound, string filename, bool bWait);
        void Restore(string app);
        void RunApp(string target, string _params, string startIn, int iMode);
        void SendKeys(string app, string keys, bool wait);
        object SQL(string connectionString, string query);
        void Trace(string filename, string message);
        void TriggerExternalEvent(string name, object value);
        void Wait(int iMilliseconds);
    }
}
