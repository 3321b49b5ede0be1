/*
 * Declares the display loop of one session for its callers. Events report screens received from
 * and sent to the host, changes of the base, active and master screens, busy state, form closing,
 * submits and status. Properties expose the current screens and session state, and the methods
 * send keys, open and close forms, and wait for screens.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;
using ixrinia.OpenAccess;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The display loop of one session: the screen stack fed by the host, the keys sent to it and
    /// the forms opened over it. <see cref="DisplayManager"/> is the implementation.
    /// </summary>
    public interface IDisplayManager
    {
        event EventHandler<ScreenEventArgs> ReceivedScreen;
        event EventHandler<SendScreenEventArgs> SendScreen;
        event EventHandler<ScreenEventArgs> BaseScreenChanging;
        event EventHandler<ScreenEventArgs> BaseScreenChanged;
        event EventHandler<ScreenEventArgs> ActiveScreenChanged;
        event EventHandler<ScreenEventArgs> MasterScreenChanged;
        event EventHandler<EventArgs> BackColorChanged;
        event EventHandler<BusyStateChangedEventArgs> BusyStateChanged;
        event EventHandler<ScreenEventArgs> PreCloseForm;
        event EventHandler<ScreenEventArgs> PostCloseForm;
        event EventHandler<SubmitEventArgs> Submit;
        event EventHandler<CalculatePropertyErrorEventArgs> CalculatePropertyError;
        /// <summary>
        /// This event uses the StatusChangedHandler delegate type instead of the
        /// EventHandler&lt;T&gt; pattern the other events use.
        /// </summary>
        event StatusChangedHandler StatusChanged;

        IScreen MasterScreen { get; }
        IScreen ActiveScreen { get; }
        IScreen BaseScreen { get; }
        LookColor BackColor { get; set; }
        StatusIndicators Status { get; }
        bool IsBusy { get; }
        bool IsClientBusy { get; }
        DisplayMode DisplayMode { get; set; }
        IOpenAccessDisplayHostSession DisplayHostSession { get; }
        string SessionName { get; set; }
        string Title { get; }
        CancellationToken? WaitWhileBusyCancelToken { get; set; }

        /// <summary>
        /// Both field arguments default to null, so a caller can send a key on its own.
        /// </summary>
        void SendKey(VirtualKey key, IField focusField = null, IField autoEnter = null);
        void Update(VirtualKey virtualKey, IField focusField, IField autoEnterField);
        void TriggerStatusChanged();
        IScreen CreateDummyScreen();
        Task OpenFileAsync(string fileName);
        IScreen OpenForm(string sForm, string tag);
        IScreen OpenMasterForm(string masterFormName);
        void CloseForm();
        void CloseMasterForm();
        /// <summary>
        /// WaitForScreen returns its outcome as a bool. WaitForScreens returns nothing and takes a
        /// token to stop waiting.
        /// </summary>
        bool WaitForScreen();
        void WaitForScreens(CancellationToken cancelToken);
        void StartListening();
        bool StopListening();
        /// <summary>
        /// When the argument is omitted, preserveScreenProperties is true.
        /// </summary>
        void RenewAllScreens(bool preserveScreenProperties = true);
    }
}
