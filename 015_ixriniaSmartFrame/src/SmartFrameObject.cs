using CefSharp;
using ixrinia.Utilities;
using System;
using System.Linq;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// Object exposed to page script; its members forward to the window view model, the pop-up
    /// handler and the window.
    /// </summary>
    public class SmartFrameObject
    {
        private IJavascriptCallback m_ClosingCallback = null;
        public CefLifeSpanHandler LifeSpanHandler { get; }

        private IDispatcher Dispatcher { get; }
        private IModelessWindowView Window { get; }

        internal SmartFrameWindowViewModel SmartFrameWindowViewModel { get; set; }

        public SmartFrameObject(CefLifeSpanHandler lifeSpanHandler, IDispatcher dispatcher, IModelessWindowView window)
        {
            LifeSpanHandler = lifeSpanHandler;
            Dispatcher = dispatcher;
            Window = window;
        }

        public void RegisterOnClosingCallback(IJavascriptCallback callback)
        {
            ClosingCallback = callback;
        }

        /// <summary>
        /// Returns whether the window may close; the page's registered callback may veto it.
        /// </summary>
        internal bool InternalOnClosing()
        {
            // Give client solution a chance to stop closing
            try
            {
                if (m_ClosingCallback?.IsDisposed == false)
                {
                    if (m_ClosingCallback.CanExecute)
                    {
                        // Off the UI thread the callback is not run and closing is allowed.
                        if (!Dispatcher.CheckAccess())
                        {
                            return true;
                        }

                        // Blocks on the callback's result, so a page that never answers stalls
                        // closing.
                        var result = Dispatcher
                            .Run(() => ClosingCallback.ExecuteAsync())
                            ?.Result?.Result?.ToString();

                        // Only a result reading as true or false decides; any other value, a
                        // missing callback or a thrown error lets the window close.
                        if(bool.TryParse(result, out var shouldClose))
                        {
                            return shouldClose;
                        }
                    }
                }

                return true;
            }
            catch
            {
                return true;
            }
        }

        public IJavascriptCallback ClosingCallback
        {
            get { return m_ClosingCallback; }
            set { m_ClosingCallback = value; }
        }

        public void Close()
        {
            // Queued on the dispatcher because page script calls arrive off the UI thread.
            Dispatcher.BeginInvoke(new Action(() => Window.Close()));
        }

        /// <summary>
        /// Gets and sets the current zoom value for the SmartFrame.
        /// </summary>
        public int ZoomPercent
        {
            // Needs SmartFrameWindowViewModel to be set before page script reads or writes zoom,
            // or these members throw.
            get => SmartFrameWindowViewModel.ZoomPercent;
            set => SmartFrameWindowViewModel.ZoomPercent = value;
        }
        
        /// <summary>
        /// Gets and sets the visibility of the Zoom Controls
        /// </summary>
        public bool IsZoomVisible
        {
            get => SmartFrameWindowViewModel.ZoomVisibility == System.Windows.Visibility.Visible;
            // Hiding collapses the controls so they take no layout space.
            set => SmartFrameWindowViewModel.ZoomVisibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public bool EnableExternalPopups
        {
            get => LifeSpanHandler.EnableExternalPopups;
            set => LifeSpanHandler.EnableExternalPopups = value;
        }

        /// <summary>
        /// Returns the length of storage. (Number of [key, value] pairs)
        /// </summary>
        public int LocalStorageGetLength()
            => SmartFrameWindowViewModel.LocalStorage.GetLength();

        /// <summary>
        /// Returns the key of existing value in storage by index.
        /// </summary>
        /// <param name="index">Index of requested value</param>
        public string LocalStorageGetKey(int index)
            => SmartFrameWindowViewModel.LocalStorage.GetKey(index);

        /// <summary>
        /// Returns the value from storage by a key name.
        /// </summary>
        /// <param name="key">Name of requested value</param>
        public string LocalStorageGetValue(string key)
            => SmartFrameWindowViewModel.LocalStorage.GetValue(key);

        /// <summary>
        /// Sets the value with a key into the storage.
        /// </summary>
        public void LocalStorageSetItem(string key, string value) =>
            SmartFrameWindowViewModel.LocalStorage.SetItem(key, value);

        /// <summary>
        /// Removes the value with the given key name from storage.
        /// </summary>
        public void LocalStorageRemoveItem(string key) =>
            SmartFrameWindowViewModel.LocalStorage.RemoveItem(key);

        /// <summary>
        /// Removes all key-value pairs from storage.
        /// </summary>
        public void LocalStorageClear()
            => SmartFrameWindowViewModel.LocalStorage.Clear();
    }
}
