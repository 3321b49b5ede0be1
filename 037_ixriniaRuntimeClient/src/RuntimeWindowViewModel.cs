/*
 * Backs the runtime window. Most of its state and events are forwarded to a lazily created
 * MultiSessionViewModel, while WindowState and ClientSize are kept here. The constructor restores
 * the position and state saved in the solution's "Runtime" user settings, or marks ClientSize
 * empty so the view applies its default size, and then registers its commands in a CommandSink.
 * Geometry changes raised by the multi-session model are raised again here so that bindings see
 * them. Closing goes through CloseWindow, which can be cancelled, asks the multi-session model to
 * close, then raises WindowClosed and saves the position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI.MVVM;
using WindowClosedEventArgs = ixrinia.Utilities.UI.MVVM.WindowClosedEventArgs;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Represents a runtime window.
    /// </summary>
    public class RuntimeWindowViewModel : ObservableObject, IRuntimeWindow, IRuntimeClient, ISessionEvents, Utilities.UI.MVVM.IWindowCloseCancelable, ICommandSink
    {
        #region Fields ...

        /// <summary>
        /// Equal to the 636 by 357 base size used by the window's default sizing; the window also
        /// uses it as the default for its ClientSize property.
        /// </summary>
        public static Size DefaultClientSize = new Size(636, 357);
        /// <summary>
        /// Because this field is public, the Lazy can be evaluated outside MultiSessionViewModel;
        /// the PropertyChanged subscription is made only when that property does the first
        /// evaluation.
        /// </summary>
        public Lazy<MultiSessionViewModel> m_MultiSessionViewModel;

        /// <summary>
        /// The constructor replaces this with Size.Empty when no position was saved, which the
        /// window reads as a request for default sizing.
        /// </summary>
        private Size m_ClientSize = DefaultClientSize;
        private readonly IRuntimeSolution m_Solution;
        private WindowState m_WindowState;

        #endregion Fields ...

        #region Constructors ...

        /// <summary>
        /// Throws ArgumentNullException for a null solution or multiSessionViewModel;
        /// productFeatures may be null.
        /// </summary>
        public RuntimeWindowViewModel(IRuntimeSolution solution, Lazy<MultiSessionViewModel> multiSessionViewModel, IEnumerable<IProductFeature> productFeatures = null)
        {
            m_Solution = solution ?? throw new ArgumentNullException("solution");
            m_MultiSessionViewModel = multiSessionViewModel ?? throw new ArgumentNullException("multiSessionViewModel");
            
            var settings = new RuntimeSettings(m_Solution.UserSettings, "Runtime");

            WindowState = settings.WindowState;
            var rect = settings.WindowPosition;
            if (rect.HasValue)
            {
                // These setters create the multi-session model through the MultiSessionViewModel
                // property. The casts truncate, so a saved Left of 100.7 becomes 100.
                Left = (int)rect.Value.Left;
                Top = (int)rect.Value.Top;
                Width = (int)rect.Value.Width;
                Height = (int)rect.Value.Height;
            }
            else
            {
                // When no position was saved, this overrides the WindowState read above.
                WindowState = WindowState.Normal;
                ClientSize = Size.Empty;
            }
            
            // RegisterCommands is virtual and called from this constructor, so an override runs
            // before a derived class's constructor body.
            RegisterCommands();

            if (productFeatures != null)
            {
                // Feature commands go into the same CommandSink after the built-in Close and
                // DefaultViewSize registrations.
                productFeatures.ForEach(feature => feature.RegisterCommands(CommandSink));
            }
        }

        #endregion Constructors ...

        #region Properties ...
        
        public bool IsWindowClosed { get; private set; }

        public MultiSessionViewModel MultiSessionViewModel
        {
            get 
            {
                // IsValueCreated is read before Value, so the handler is attached once, on the
                // evaluation this getter causes.
                var hasBeenUsed = m_MultiSessionViewModel.IsValueCreated;
                var m_CurrentSessionViewModel = m_MultiSessionViewModel.Value;
                if(!hasBeenUsed)
                {
                    m_CurrentSessionViewModel.PropertyChanged += OnRuntimeControlPropertyChanged;
                }
                return m_CurrentSessionViewModel;
            }
        }
        
        public bool Activated
        {
            get { return this.MultiSessionViewModel.Activated; }
            set { this.MultiSessionViewModel.Activated = value; }
        }

        public int Height
        {
            get { return this.MultiSessionViewModel.Height; }
            set { this.MultiSessionViewModel.Height = value; }
        }

        public IDisplayManager DisplayManager
        {
            get { return this.MultiSessionViewModel.DisplayManager; }
        }

        public ViewModelBase OverlayView
        {
            get { return this.MultiSessionViewModel.OverlayView; }
            set { this.MultiSessionViewModel.OverlayView = value; }
        }

        #endregion Properties ...

        #region Methods ...

        /// <summary>
        /// Unlike CloseWindow, this skips WindowClosing and does not save the position; because it
        /// marks the window closed, a later CloseWindow returns true at once.
        /// </summary>
        public void ForceClose()
        {
            this.MultiSessionViewModel.ForceClose();
            IsWindowClosed = true;

            WindowClosed?.Invoke(this, new WindowClosedEventArgs());
        }

        public bool IsClosed
        {
            get { return this.MultiSessionViewModel.IsClosed; }
        }

        #endregion Methods ...

        #region IRuntimeClient Members

        public bool IsDebuggingEnabled
        {
            get { return this.MultiSessionViewModel.IsDebuggingEnabled; }
            set { this.MultiSessionViewModel.IsDebuggingEnabled = value; }
        }

        public IRuntimeEnvironment RuntimeEnvironment
        {
            get { return this.MultiSessionViewModel.RuntimeEnvironment; }
        }

        public bool StepIntoOnLoad
        {
            get { return this.MultiSessionViewModel.StepIntoOnLoad; }
            set { this.MultiSessionViewModel.StepIntoOnLoad = value; }
        }

        public string UserRunnable
        {
            get { return this.MultiSessionViewModel.UserRunnable; }
            set { this.MultiSessionViewModel.UserRunnable = value; }
        }

        public bool Close()
        {
            return CloseWindow();
        }

        public void Run(string runnable, bool stepInto)
        {
            this.MultiSessionViewModel.Run(runnable, stepInto);
        }

        public void RestoreFocus()
        {
            this.MultiSessionViewModel.RestoreFocus();
        }

        public void ReloadSettings()
        {
            this.MultiSessionViewModel.ReloadSettings();
        }

        #endregion IRuntimeClient Members

        #region Events

        public event EventHandler<WindowClosedEventArgs> WindowClosed;

        /// <summary>
        /// Adding or removing a handler on these forwarded events goes through
        /// MultiSessionViewModel, which creates the multi-session model if needed.
        /// </summary>
        public event EventHandler<RunnableEventArgs> RunnableStarted
        {
            add { this.MultiSessionViewModel.RunnableStarted += value; }
            remove { this.MultiSessionViewModel.RunnableStarted -= value; }
        }

        public event EventHandler<RunnableEventArgs> RunnableFinished
        {
            add { this.MultiSessionViewModel.RunnableFinished += value; }
            remove { this.MultiSessionViewModel.RunnableFinished -= value; }
        }

        public event EventHandler<BreakEventArgs> EditSource
        {
            add { this.MultiSessionViewModel.EditSource += value; }
            remove { this.MultiSessionViewModel.EditSource -= value; }
        }

        public event EventHandler<SessionEventArgs> SessionEventTriggered
        {
            add { this.MultiSessionViewModel.SessionEventTriggered += value; }
            remove { this.MultiSessionViewModel.SessionEventTriggered -= value; }
        }

        public event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered
        {
            add { this.MultiSessionViewModel.SessionExternalEventTriggered += value; }
            remove { this.MultiSessionViewModel.SessionExternalEventTriggered -= value; }
        }

        public event EventHandler<ShowScreenEventArgs> ShowScreen
        {
            add { this.MultiSessionViewModel.ShowScreen += value; }
            remove { this.MultiSessionViewModel.ShowScreen -= value; }
        }

        public event EventHandler<RuntimeClosedEventArgs> Closed
        {
            add { this.MultiSessionViewModel.Closed += value; }
            remove { this.MultiSessionViewModel.Closed -= value; }
        }

        /// <summary>
        /// Raised by CloseWindow before the multi-session model is asked to close; if a handler
        /// sets Cancel, the close stops and CloseWindow returns false.
        /// </summary>
        public event EventHandler<CancelEventArgs> WindowClosing;
        #endregion Events

        #region IMainWindow Members

        /// <summary>
        /// Gets or sets the client size of the window.
        /// </summary>
        /// <value>
        /// An empty <see cref="Size"/> if not set; otherwise, the window's client size.
        /// </value>
        public Size ClientSize
        {
            get { return m_ClientSize; }
            set { SetProperty(ref m_ClientSize, value); }
        }

        public Size DesiredClientSize
        {
            get { return this.MultiSessionViewModel.DesiredClientSize; }
            set { this.MultiSessionViewModel.DesiredClientSize = value; }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Shortcut info may throw any.")]
        public string Icon
        {
            get
            {
                try
                {
                    if (StartupInfo.IsShortcut)
                        return StartupInfo.ShortcutIconPath;
                }
                catch (Exception)
                { }
                return "/ixrinia.IDE.Resources;Component/Graphics/General/Smartclient.ico";
            }
        }

        /// <summary>
        /// Gets or sets the left position of the window.
        /// </summary>
        public int Left
        {
            // Left, Top, Width and Height are stored on the multi-session model; its
            // PropertyChanged for these names is raised again here by
            // OnRuntimeControlPropertyChanged.
            get { return this.MultiSessionViewModel.Left; }
            set { this.MultiSessionViewModel.Left = value; }
        }

        /// <summary>
        /// Gets or sets the top position of the window.
        /// </summary>
        public int Top
        {
            get { return this.MultiSessionViewModel.Top; }
            set { this.MultiSessionViewModel.Top = value; }
        }

        /// <summary>
        /// Gets or sets the width of the window.
        /// </summary>
        public int Width
        {
            get { return this.MultiSessionViewModel.Width; }
            set { this.MultiSessionViewModel.Width = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="WindowState"/> of the window.
        /// </summary>
        public WindowState WindowState
        {
            // Kept here rather than on the multi-session model, and written to settings by
            // SaveWindowPosition.
            get { return m_WindowState; }
            set { SetProperty(ref m_WindowState, value); }
        }

        public Visibility Visibility
        {
            get { return this.MultiSessionViewModel.Visibility; }
            set { this.MultiSessionViewModel.Visibility = value; }
        }

        public void ActivateWindow()
        {
            this.MultiSessionViewModel.ActiveSession.ActivateWindow();
        }

        public void TriggerCustomEvent(string name, object value)
        {
            this.MultiSessionViewModel.TriggerCustomEvent(name, value);
        }

        #endregion IMainWindow Members

        #region ICommandSink Members

        public CommandSink CommandSink
        {
            get; 
        } = new CommandSink();

        protected virtual void RegisterCommands()
        {
            // Close can always execute and goes through CloseWindow, so it follows the same
            // cancelable sequence as Close().
            CommandSink.RegisterCommand(ApplicationCommands.Close, parameter => true, parameter => CloseWindow());
            CommandSink.RegisterCommand(RuntimeCommands.DefaultViewSize, param => CanDefaultViewSize(), param => ExecuteDefaultViewSize());
        }


        private bool CanDefaultViewSize()
        {
            return true;
        }

        /// <summary>
        /// Setting Size.Empty travels over the window's two-way binding and triggers default sizing
        /// there once the window is loaded. When ClientSize is already empty, PropertyChanged is
        /// raised directly because the value itself does not change.
        /// </summary>
        private void ExecuteDefaultViewSize()
        {
            WindowState = WindowState.Normal;
            if (ClientSize == Size.Empty)
                OnPropertyChanged("ClientSize");
            else
                ClientSize = Size.Empty;
        }
        #endregion ICommandSink Members

        #region Helpers

        /// <summary>
        /// Only these five names are raised again, under the same name; other changes on the
        /// multi-session model are not passed on.
        /// </summary>
        private void OnRuntimeControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                case "Activated":
                case "Left":
                case "Top":
                case "Width":
                case "Height":
                    OnPropertyChanged(args.PropertyName);
                    break;
            }
        }
        #endregion
        #region ICommandSink Members
        /// <summary>
        /// These explicit members forward to the CommandSink, which reports through handled whether
        /// it dealt with the command.
        /// </summary>
        bool ICommandSink.CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            return CommandSink.CanExecuteCommand(command, parameter, out handled);
        }

        void ICommandSink.ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            CommandSink.ExecuteCommand(command, parameter, out handled);
        }
        #endregion
        #region IWindowCloseCancelable Members

        /// <summary>
        /// Returns true at once if the window is already closed, without raising events again.
        /// Otherwise WindowClosing may cancel, and then the multi-session model's Close result
        /// decides. Only on success is WindowClosed raised and the position saved, so a failed
        /// close leaves IsWindowClosed false and can be tried again.
        /// </summary>
        public bool CloseWindow()
        {
            if (IsWindowClosed)
                return true;

            var args = new CancelEventArgs();
            WindowClosing?.Invoke(this, args);
            if (args.Cancel)
                return false;

            IsWindowClosed = this.MultiSessionViewModel.Close();

            if (IsWindowClosed)
            {
                WindowClosed?.Invoke(this, new WindowClosedEventArgs());

                SaveWindowPosition();
            }

            return IsWindowClosed;
        }

        private void SaveWindowPosition()
        {
            // Writes the same "Runtime" section that the constructor reads, storing the integer
            // geometry and the current WindowState, which may be Maximized or Minimized.
            var settings = new RuntimeSettings(m_Solution.UserSettings, "Runtime")
            {
                WindowPosition = new Rect(Left, Top, Width, Height),
                WindowState = WindowState
            };
            settings.Save();
        }
        #endregion IWindowCloseCancelable Members
    }
}
