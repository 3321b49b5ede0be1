/*
 * Listens to a display manager's screen traffic and host session and re-raises what recording
 * needs as its own events. Each received screen, and any screen already active at construction,
 * may raise AddStep, then raises ReceiveScreen, and then gets a fresh field-watching collection
 * whose OnChange events on unprotected fields become FieldChanged; the previous screen's
 * collection is disposed first. Connect and disconnect are posted through the dispatcher, while
 * screen sends are forwarded on the calling thread. Dispose detaches the four handlers and
 * disposes the current field collection.
 */
using System;

using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder {
    public class ConnectedEventArgs : EventArgs {
        public Connection Connection { get; }

        public ConnectedEventArgs(Connection connection) {
            Connection = connection;
        }
    }

    public class FieldChangedEventArgs : EventArgs {
        public Field Field { get; }

        public object State { get; }

        public FieldChangedEventArgs(Field field, object state = null) {
            Field = field;
            State = state;
        }
    }

    public class AddStepEventArgs : EventArgs {
        public Screen Screen { get; }

        public AddStepEventArgs(Screen screen) {
            Screen = screen;
        }
    }

    public class TransactionRecorderErrorArgs : EventArgs {
        public IScreen Screen { get; }
        public Exception Exception { get; }

        public TransactionRecorderErrorArgs(IScreen screen, Exception exception) {
            Screen = screen;
            Exception = exception;
        }
    }

    public class TransactionRecorder : ITransactionRecorder, IDisposable {
        private IDisplayManager DisplayManager { get; }

        private IDispatcher Dispatcher { get; }

        /// <summary>
        /// Watches the current screen's fields; replaced for each received screen and disposed with
        /// the recorder.
        /// </summary>
        private ObservableEventTriggeredCollection<Field> EventTriggeredCollection { get; set; }

        public event EventHandler<ScreenEventArgs> ReceiveScreen;

        public event EventHandler<FieldChangedEventArgs> FieldChanged;

        public event EventHandler<SendScreenEventArgs> SendScreen;

        public event EventHandler<AddStepEventArgs> AddStep;

        public event EventHandler<TransactionRecorderErrorArgs> Error;

        public event EventHandler<ConnectedEventArgs> Connected;

        public event EventHandler Disconnected;

        public TransactionRecorder(IDisplayManager displayManager, IDispatcher dispatcher) {
            DisplayManager = displayManager;
            Dispatcher = dispatcher;
            DisplayManager.ReceivedScreen += OnDisplayManagerReceivedScreen;
            DisplayManager.SendScreen += OnDisplayManagerSendScreen;
            ((IHostSession)DisplayManager.DisplayHostSession).Connected += OnDisplayManagerSessionConnected;
            ((IHostSession)DisplayManager.DisplayHostSession).Disconnected += OnDisplayManagerSessionDisconnected;
            // A screen already shown when the recorder is created is handled as if just received,
            // so it can become a step without waiting for the next screen.
            if(DisplayManager.ActiveScreen != null) {
                BindRecordingEvents((Screen)DisplayManager.ActiveScreen);
            }
        }

        public void Dispose() {
            DisplayManager.ReceivedScreen -= OnDisplayManagerReceivedScreen;
            DisplayManager.SendScreen -= OnDisplayManagerSendScreen;
            ((IHostSession)DisplayManager.DisplayHostSession).Connected -= OnDisplayManagerSessionConnected;
            ((IHostSession)DisplayManager.DisplayHostSession).Disconnected -= OnDisplayManagerSessionDisconnected;
            EventTriggeredCollection?.Dispose();
            GC.SuppressFinalize(this);
        }

        private void OnDisplayManagerSessionConnected(Connection connection) {
            // Posted with BeginInvoke, so subscribers run through the dispatcher rather than
            // inside the session callback.
            Dispatcher.BeginInvoke(new Action(() => Connected?.Invoke(this, new ConnectedEventArgs(connection))));
        }

        /// <summary>
        /// The exception info is not used; subscribers get only EventArgs.Empty.
        /// </summary>
        private void OnDisplayManagerSessionDisconnected(Connection connection, System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionInfo) {
            Dispatcher.BeginInvoke(new Action(() => Disconnected?.Invoke(this, EventArgs.Empty)));
        }

        private void OnDisplayManagerReceivedScreen(object sender, ScreenEventArgs screenEventArgs) {
            BindRecordingEvents((Screen) screenEventArgs.Screen);
        }

        private void BindRecordingEvents(Screen screen) {
            try {
                // The previous screen's watcher is disposed first so its fields no longer raise
                // FieldChanged.
                EventTriggeredCollection?.Dispose();
                // AddStep is raised before ReceiveScreen, and the new watcher is set up only after
                // both.
                OnReceiveScreen(screen);
                ReceiveScreen?.Invoke(this, new ScreenEventArgs(screen));
                EventTriggeredCollection = new ObservableEventTriggeredCollection<Field>(screen.Fields);
                EventTriggeredCollection.CollectionItemChanged += OnEventTriggeredCollectionItemChanged;
            }
            catch(Exception ex) {
                Error?.Invoke(this, new TransactionRecorderErrorArgs(screen, ex));
            }
        }

        private void OnDisplayManagerSendScreen(object sender, SendScreenEventArgs screenEventArgs) {
            // Forwarded synchronously with the same args.
            SendScreen?.Invoke(this, screenEventArgs);
        }

        private void OnEventTriggeredCollectionItemChanged(object sender, CollectionItemEventTriggeredEventArgs<Field> args) {
            // Only OnChange events from unprotected fields are passed on; protected fields and
            // other event names are ignored.
            if(args.EventName == "OnChange" && !args.Item.IsProtected) {
                FieldChanged?.Invoke(this, new FieldChangedEventArgs(args.Item, args.State));
            }
        }

        private void OnReceiveScreen(Screen screen) {
            // No step is added while the host is busy or for a transitional screen; ReceiveScreen
            // and field watching still happen for it.
            if(((IHostSession)DisplayManager.DisplayHostSession).IsHostBusy || screen.Transitional) return;
            AddStep?.Invoke(this, new AddStepEventArgs(screen));
        }
    }
}
