/*
 * Wraps a lazily created MultiSessionViewModel as the runtime window's view model, forwarding most
 * runtime properties, methods and event subscriptions straight to it. The first read of the
 * MultiSessionViewModel property creates the inner object and subscribes to its property changes,
 * so placement and activation changes are re-raised here for the window's bindings. Window state
 * and client size are held locally; the constructor restores placement from the "Runtime" user
 * settings, and a successful CloseWindow writes it back. Close and default-view-size commands are
 * registered in the CommandSink, followed by each product feature's commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autofac;
using ixrinia.ApplicationContext;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.MVVM;
using ixrinia.WPFControls.States;
using Color = System.Windows.Media.Color;
using ixrinia.Runtime;
using ixrinia.ApplicationContext.Session;
using ixrinia.RuntimeClient.Interfaces;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ixrinia.RuntimeClient
{
    // This class combines the sessionUI with the runtime window

    /// <summary>
    /// This class represents the RuntimeWindow
    /// </summary>
    public class MultiSessionRuntimeWindowViewModel 
        : ObservableObject, IRuntimeWindow, IRuntimeClient, ISessionEvents, IWindowCloseCancelable,
        ICommandSink
    {

        /// <summary>
        /// Supplies the user settings that placement is read from at construction and written to on
        /// close.
        /// </summary>
        private readonly IRuntimeSolution m_Solution;
        /// <summary>
        /// Go through the MultiSessionViewModel property: only its getter adds the property-change
        /// subscription, and only when that getter is the one that creates the value.
        /// </summary>
        public Lazy<MultiSessionViewModel> m_MultiSessionViewModel;
        public bool IsWindowClosed { get; private set; }


        public MultiSessionViewModel MultiSessionViewModel
        {
            get
            {
                // IsValueCreated is read before Value so the getter can tell whether this call
                // created the instance, attaching the handler exactly once.
                var isCreated = m_MultiSessionViewModel.IsValueCreated;
                var viewModel = m_MultiSessionViewModel.Value;
                if (!isCreated)
                {
                    viewModel.PropertyChanged+= OnRuntimeControlPropertyChanged;
                }
                return viewModel;
            }
        }

        #region IRuntimeControl Interface

        /// <summary>
        /// The runtime-control members below hold no state here; each reads or writes the inner
        /// view model, creating it if needed.
        /// </summary>
        public bool Activated
        {
            get { return MultiSessionViewModel.Activated; }
            set { MultiSessionViewModel.Activated = value; }
        }

        public int Height
        {
            get { return MultiSessionViewModel.Height; }
            set { MultiSessionViewModel.Height = value; }
        }

        public IDisplayManager DisplayManager
        {
            get { return MultiSessionViewModel.DisplayManager; }
        }

        public ViewModelBase OverlayView
        {
            get { return MultiSessionViewModel.OverlayView; }
            set
            {
                MultiSessionViewModel.OverlayView = value;
            }
        }

        public bool IsClosed
        {
            get { return MultiSessionViewModel.IsClosed; }
        }
        /// <summary>
        /// Skips the WindowClosing check and the settings save done by CloseWindow; it marks the
        /// window closed and raises WindowClosed regardless.
        /// </summary>
        public void ForceClose()
        {
            MultiSessionViewModel.ForceClose();
            IsWindowClosed = true;
            WindowClosed?.Invoke(this, new WindowClosedEventArgs());
        }

        /// <summary>
        /// Goes through CloseWindow, so it can be cancelled and returns false when the window stays
        /// open.
        /// </summary>
        public bool Close()
        {
            return CloseWindow();
        }

        public bool IsDebuggingEnabled
        {
            get { return MultiSessionViewModel.IsDebuggingEnabled; }
            set { MultiSessionViewModel.IsDebuggingEnabled = value; }
        }

        public IRuntimeEnvironment RuntimeEnvironment
        {
            get { return MultiSessionViewModel.RuntimeEnvironment; }
        }

        public bool StepIntoOnLoad
        {
            get { return MultiSessionViewModel.StepIntoOnLoad; }
            set { MultiSessionViewModel.StepIntoOnLoad = value; }
        }

        public string UserRunnable
        {
            get { return MultiSessionViewModel.UserRunnable; }
            set { MultiSessionViewModel.UserRunnable = value; }
        }

        public void Run(string runnable, bool stepInto)
        {
            MultiSessionViewModel.Run(runnable, stepInto);
        }

        public void ReloadSettings()
        {
            MultiSessionViewModel.ReloadSettings();
        }

        #endregion

        #region IRuntimeClient Interface

        /// <summary>
        /// Handlers are added to and removed from the inner view model directly, so they receive
        /// whatever sender it raises the event with.
        /// </summary>
        public event EventHandler<RunnableEventArgs> RunnableStarted
        {
            add { MultiSessionViewModel.RunnableStarted += value; }
            remove { MultiSessionViewModel.RunnableStarted -= value; }
        }

        public event EventHandler<RunnableEventArgs> RunnableFinished
        {
            add { MultiSessionViewModel.RunnableFinished += value; }
            remove { MultiSessionViewModel.RunnableFinished -= value; }
        }

        public event EventHandler<BreakEventArgs> EditSource
        {
            add { MultiSessionViewModel.EditSource += value; }
            remove { MultiSessionViewModel.EditSource -= value; }
        }

        public event EventHandler<SessionEventArgs> SessionEventTriggered
        {
            add { MultiSessionViewModel.SessionEventTriggered += value; }
            remove { MultiSessionViewModel.SessionEventTriggered -= value; }
        }

        public event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered
        {
            add { MultiSessionViewModel.SessionExternalEventTriggered += value; }
            remove { MultiSessionViewModel.SessionExternalEventTriggered -= value; }
        }

        public event EventHandler<ShowScreenEventArgs> ShowScreen
        {
            add { MultiSessionViewModel.ShowScreen += value; }
            remove { MultiSessionViewModel.ShowScreen -= value; }
        }
        public event EventHandler<ShowHostScreenEventArgs> ShowHostScreen
        {
            add { MultiSessionViewModel.ShowHostScreen += value; }
            remove { MultiSessionViewModel.ShowHostScreen -= value; }
        }

        public event EventHandler<RuntimeClosedEventArgs> Closed
        {
            add { MultiSessionViewModel.Closed += value; }
            remove { MultiSessionViewModel.Closed -= value; }
        }

        #endregion

        /// <summary>
        /// An empty value is what the window's ClientSize handling treats as a request for default
        /// sizing.
        /// </summary>
        private Size m_ClientSize = RuntimeWindowViewModel.DefaultClientSize;

        public Size ClientSize
        {
            get { return m_ClientSize; }
            set { SetProperty(ref m_ClientSize, value); }
        }

        public int Left
        {
            get { return MultiSessionViewModel.Left; }
            set { MultiSessionViewModel.Left = value; }
        }

        public int Top
        {
            get { return MultiSessionViewModel.Top; }
            set { MultiSessionViewModel.Top = value; }
        }

        public int Width
        {
            get { return MultiSessionViewModel.Width; }
            set { MultiSessionViewModel.Width = value; }
        }

        /// <summary>
        /// Kept here rather than on the inner view model; changes are announced through
        /// SetProperty.
        /// </summary>
        private WindowState m_WindowState;
        public WindowState WindowState
        {
            get { return m_WindowState; }
            set { SetProperty(ref m_WindowState, value); }
        }

        public Visibility Visibility
        {
            get { return MultiSessionViewModel.Visibility; }
            set { MultiSessionViewModel.Visibility = value; }
        }

        /// <summary>
        /// WindowClosing lets listeners cancel CloseWindow; WindowClosed follows a successful close
        /// or ForceClose.
        /// </summary>
        public event EventHandler<WindowClosedEventArgs> WindowClosed;
        public event EventHandler<CancelEventArgs> WindowClosing;

        /// <summary>
        /// Command sink manages Commands on the window
        /// </summary>
        public CommandSink CommandSink { get; } = new CommandSink();

        /// <summary>
        /// Assigning Left, Top, Width and Height here goes through the inner view model, so a saved
        /// position creates it during construction.
        /// </summary>
        public MultiSessionRuntimeWindowViewModel(IRuntimeSolution solution, Lazy<MultiSessionViewModel> multiSessionViewModel,
                                                  IEnumerable<IProductFeature> productFeatures)
        {
            m_Solution = solution ?? throw new ArgumentNullException("solution");
            m_MultiSessionViewModel = multiSessionViewModel ?? throw new ArgumentNullException("multiSessionViewModel");


            // Get current window layout state from settings
            RuntimeSettings settings = new RuntimeSettings(m_Solution.UserSettings, "Runtime");
            WindowState = settings.WindowState;
            var rect = settings.WindowPosition;
            // A saved position restores placement only, and ClientSize keeps its default; casting
            // to int truncates, e.g. 100.7 becomes 100.
            if (rect != null)
            {
                Left = (int)rect.Value.Left;
                Top = (int)rect.Value.Top;
                Width = (int)rect.Value.Width;
                Height = (int)rect.Value.Height;
            }
            else
            {
                // Overrides the stored state, and the empty client size asks the window to size
                // itself on load.
                WindowState = WindowState.Normal;
                ClientSize = System.Windows.Size.Empty;
            }

            // Built-in commands are registered first, then each product feature adds its commands
            // to the same sink.
            RegisterCommands();

            productFeatures.ForEach(feature =>
            {
                feature.RegisterCommands(CommandSink);
            });

            
        }

        public void ActivateWindow()
        {
            MultiSessionViewModel.ActiveRuntimeControl.ActivateWindow();
        }

        protected virtual void RegisterCommands()
        {
            // The Close command goes through CloseWindow, which raises WindowClosing and
            // performs SaveWindowPosition.
            CommandSink.RegisterCommand(
                ApplicationCommands.Close,
                parameter => true,
                parameter => CloseWindow());

            // CanDefaultViewSize always returns true, so this command is always enabled.
            CommandSink.RegisterCommand(RuntimeCommands.DefaultViewSize,
                param => CanDefaultViewSize(),
                param => ExecuteDefaultViewSize()
                );
        }

        /// <summary>
        /// Returns a value indicating whether default view size can be executed.
        /// </summary>
        /// <returns>Returns true if the default view size can be executed. Returns false if the default view size cannot by executed.</returns>
        private bool CanDefaultViewSize()
        {
            // can always set default view size
            return true;
        }

        /// <summary>
        /// Execute changing the view size to the default size.
        /// </summary>
        private void ExecuteDefaultViewSize()
        {
            // Client size will be updated. 
            WindowState = WindowState.Normal;

            // Size.Empty compares equal to itself, so this branch is reached on repeat requests;
            // the manual notification makes listeners re-read the unchanged empty size.
            if (ClientSize == Size.Empty)
            {
                // already empty, but want the window to resize
                OnPropertyChanged("ClientSize");
            }
            else
            {
                ClientSize = Size.Empty;
            }
        }

        /// <summary>
        /// Only these five names are re-raised under the same name, so bindings to this object's
        /// placement and Activated follow the inner view model; other changes are dropped.
        /// </summary>
        private void OnRuntimeControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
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

        /// <summary>
        /// Both sink methods delegate to CommandSink, which holds the registered commands and
        /// reports whether it handled the command.
        /// </summary>
        bool ICommandSink.CanExecuteCommand(System.Windows.Input.ICommand command, object parameter, out bool handled)
        {
            return CommandSink.CanExecuteCommand(command, parameter, out handled);
        }

        void ICommandSink.ExecuteCommand(System.Windows.Input.ICommand command, object parameter, out bool handled)
        {
            CommandSink.ExecuteCommand(command, parameter, out handled);
        }

        /// <summary>
        /// Closes the Window. Save window bounds to restore on next run.
        /// </summary>
        public bool CloseWindow()
        {
            // After a successful close, repeat calls return true without raising events or saving
            // again.
            if (IsWindowClosed)
            {
                return true;
            }

            CancelEventArgs args = new CancelEventArgs();
            // Any WindowClosing handler can set Cancel, which returns false before the inner view
            // model is asked to close.
            WindowClosing?.Invoke(this, args);

            if (args.Cancel)
            {
                return false;
            }

            // The inner view model decides the outcome; if it refuses, nothing is raised or saved
            // and false is returned.
            IsWindowClosed = MultiSessionViewModel.Close();
            if (IsWindowClosed)
            {
                WindowClosed?.Invoke(this, new WindowClosedEventArgs());
                // Position is saved after the WindowClosed handlers run, using the current Left,
                // Top, Width and Height from the inner view model.
                SaveWindowPosition();
            }
            return IsWindowClosed;
        }

        private void SaveWindowPosition()
        {
            // Writes to the same "Runtime" section the constructor reads, so the next start
            // restores this placement and state.
            RuntimeSettings settings = new RuntimeSettings(m_Solution.UserSettings, "Runtime")
            {
                WindowPosition = new System.Windows.Rect(Left, Top, Width, Height),
                WindowState = WindowState
            };

            settings.Save();
        }
    }
}
