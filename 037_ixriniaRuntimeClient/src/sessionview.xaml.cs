/*
 * Connects a session's keyboard input to a host and manages focus, overtype mode, printing and
 * clipboard gating for the session UI. Keystrokes collect in a bound KeyboardBuffer.
 * OnKeystrokeAdded subscribes OnThreadIdle once and may send a leading AID key straight away.
 * ProcessKey then takes one item per idle pass: it sends AID keys as HostKey values through
 * AidKeyPressedCommand and hands other keys back to the buffer with IssueKey. The
 * IsConnectedToThreadIdle flag tracks that subscription; OnThreadIdle drops it once the buffer is
 * empty, and OnClosed drops it when IsClosed becomes true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;



namespace ixrinia.RuntimeClient
{
   [DesignTimeVisible(false)]
   public partial class SessionView
   {
      #region Constructor

      /// <summary>
      /// Runs once, before the first SessionView is used, so every instance sees the same
      /// EnableFastDataGrid value read from the application settings.
      /// </summary>
      static SessionView()
      {
         // GetEntryAssembly can return null when the process was not started from a managed entry
         // assembly, so the configuration is only opened when there is a location to open.
         if (Assembly.GetEntryAssembly() != null)
         {
            ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
         }

         // The setting is applied only when it parses as a boolean; a missing or unparsable entry
         // leaves the default false in place.
         LoadFromAppConfig(ConfigurationManager.AppSettings);
      }

      public SessionView ()
      {
         // Must run before the handlers below, because they and the DataContextChanged lambda use
         // named parts such as MainToolBarTray, GuiView and EmulatorView.
         InitializeComponent();
         // The session's commands go to its view model's sink (bound in MultiSessionView's template).
         CommandBindings.AddRange(RuntimeCommands.CreateCommandSinkBindings());
         // The toolbar tray shows the session's main toolbar.
         DataContextChanged += (sender, e) => MainToolBarTray.ItemsSource = e.NewValue is SessionViewModel session ? new[] { session.ToolBars.MainToolBar } : null;
         // Ctrl+Shift+C opens the console through OpenConsoleCommand (bound in MultiSessionView's template).
         var openConsole = new KeyBinding { Gesture = new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift) };
         // A KeyBinding has no data context of its own here, so the binding names this view as its
         // source; the gesture then follows any later change to OpenConsoleCommand.
         BindingOperations.SetBinding(openConsole, InputBinding.CommandProperty, new Binding(nameof(OpenConsoleCommand)) { Source = this });
         InputBindings.Add(openConsole);

         //
         // Wire up event handler for key strokes to be forwarded to the host
         //
         this.IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;

         // Redirects overtype state to each element just before it receives focus, so the element
         // starts in the session's current mode.
         this.PreviewGotKeyboardFocus += OnPreviewGotKeyboardFocus;
         this.GotKeyboardFocus += OnGotKeyboardFocus;
         // KeyDown and KeyUp share one handler; it tells them apart through e.IsDown and
         // e.RoutedEvent.
         this.KeyDown += OnKeyStroke;
         this.KeyUp += OnKeyStroke;
         // Preview handlers attached at this level see command queries and executions from every
         // descendant before the targets do, which lets this view veto clipboard commands and
         // absorb KeyboardNewLine.
         CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecute);
         CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecuted);
      }

      /// <summary>
      /// Reads the optional flag from the settings collection; only the EnableFastDataGrid key is
      /// consulted.
      /// </summary>
      private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
      {
         bool enableFastDataGrid;
         if (nameValueCollection.TryGetBoolean("EnableFastDataGrid", out enableFastDataGrid))
         {
            EnableFastDataGrid = enableFastDataGrid;
         }
      }

      /// <summary>
      /// Process-wide flag, false unless the application configuration turns it on.
      /// </summary>
      private static bool EnableFastDataGrid { get; set; } = false;

      #endregion

      #region AidKeyPressedCommand

      public ICommand AidKeyPressedCommand
      {
         get { return (ICommand)GetValue(AidKeyPressedCommandProperty); }
         set { SetValue(AidKeyPressedCommandProperty, value); }
      }

      /// <summary>
      /// Registered with a null default. OnKeyStroke, PreprocessAidKey and ProcessKey call this
      /// command to send AID keys, so it needs to be set before AID keys arrive.
      /// </summary>
      public static readonly DependencyProperty AidKeyPressedCommandProperty =
              DependencyProperty.Register("AidKeyPressedCommand", typeof(ICommand),
              typeof(SessionView));

      #endregion

      #region DesiredClientSize

      public Size DesiredClientSize
      {
         get { return (Size)GetValue(DesiredClientSizeProperty); }
         set { SetValue(DesiredClientSizeProperty, value); }
      }

      /// <summary>
      /// Binds two-way by default so the size pushed by OnScrollViewerScrollChanged flows back to a
      /// bound source without an explicit Mode.
      /// </summary>
      public static readonly DependencyProperty DesiredClientSizeProperty =
              DependencyProperty.Register("DesiredClientSize", typeof(Size),
              typeof(SessionView),
              new FrameworkPropertyMetadata(
                 new Size(),
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

      #endregion

      #region ClipPopupBounds

      /// <summary>
      /// Set to true to prevent a popup from being rendedred outside the control's bounds 
      /// </summary>
      public bool ClipPopupBounds
      {
         get { return (bool)GetValue(ClipPopupBoundsProperty); }
         set { SetValue(ClipPopupBoundsProperty, value); }
      }

      /// <summary>
      /// Defaults to false, so popups may extend past the control unless this is turned on.
      /// </summary>
      public static readonly DependencyProperty ClipPopupBoundsProperty =
              DependencyProperty.Register("ClipPopupBounds", typeof(bool),
              typeof(SessionView),
              new FrameworkPropertyMetadata(false)
    );

      #endregion

      #region CloseMessagePopupCommand

      public ICommand CloseMessagePopupCommand
      {
         get { return (ICommand)GetValue(CloseMessagePopupCommandProperty); }
         set { SetValue(CloseMessagePopupCommandProperty, value); }
      }

      /// <summary>
      /// Its CanExecute result is how the key handlers decide whether Escape belongs to an open
      /// message popup rather than the host.
      /// </summary>
      public static readonly DependencyProperty CloseMessagePopupCommandProperty =
             DependencyProperty.Register("CloseMessagePopupCommand", typeof(ICommand),
                  typeof(SessionView));
      #endregion

      #region DimPopupBackground 

      /// <summary>
      /// By setting this property to false will disable the behavior that dims the background. (Gray, Invert)
      /// </summary>
      public bool DimPopupBackground
      {
         get { return (bool)GetValue(DimPopupBackgroundProperty); }
         set { SetValue(DimPopupBackgroundProperty, value); }
      }

      /// <summary>
      /// Defaults to true, so the background dimming stays on unless turned off.
      /// </summary>
      public static readonly DependencyProperty DimPopupBackgroundProperty =
              DependencyProperty.Register("DimPopupBackground", typeof(bool),
              typeof(SessionView), new FrameworkPropertyMetadata(true));

      #endregion

      #region IsClosed

      public bool IsClosed
      {
         get { return (bool)GetValue(IsClosedProperty); }
         set { SetValue(IsClosedProperty, value); }
      }

      /// <summary>
      /// The callback reacts only to a change to true; resetting to false does nothing.
      /// </summary>
      public static readonly DependencyProperty IsClosedProperty =
             DependencyProperty.Register("IsClosed", typeof(bool),
                  typeof(SessionView), new FrameworkPropertyMetadata(
                          false, OnIsClosedPropertyChangedCallback));

      private static void OnIsClosedPropertyChangedCallback(DependencyObject dependencyObject,
                DependencyPropertyChangedEventArgs args)
      {
         // The callback is registered only on SessionView, so the cast always holds.
         var view = (SessionView)dependencyObject;
         if ((bool)args.NewValue == true)
            view.OnClosed();
      }

      /// <summary>
      /// Stops idle-time key draining for a closed view and clears any application-wide cursor
      /// override.
      /// </summary>
      private void OnClosed()
      {
         if (IsConnectedToThreadIdle == true)
         {
            ComponentDispatcher.ThreadIdle -= OnThreadIdle;
         }

         // Mouse.OverrideCursor applies to the whole application, so clearing it restores the
         // cursors of every element, not just this view.
         Mouse.OverrideCursor = null; // normal cursor
      }

      #endregion

      #region IsEmulatorMode

      /// <summary>
      /// Returns true when we display the emulator window.
      /// </summary>
      public bool IsEmulatorMode
      {
         // Derived from EmulatorView's visibility rather than stored; OnGotKeyboardFocus checks it
         // to decide where focus goes.
         get { return EmulatorView.Visibility == Visibility.Visible; } 
      }

      #endregion

      #region OpenConsoleCommand

      /// <summary>
      /// Occurs when a user has requested to open the console.
      /// </summary>
      public ICommand OpenConsoleCommand
      {
         get { return (ICommand)GetValue(OpenConsoleCommandProperty); }
         set { SetValue(OpenConsoleCommandProperty, value); }
      }

      /// <summary>
      /// Has no default; the Ctrl+Shift+C key binding created in the instance constructor follows
      /// whatever command is assigned here.
      /// </summary>
      public static readonly DependencyProperty OpenConsoleCommandProperty =
              DependencyProperty.Register("OpenConsoleCommand", typeof(ICommand),
                  typeof(SessionView));
      #endregion

      #region KeyboardBuffer

      /// <summary>
      /// Gets or sets the key buffer.
      /// </summary>
      public KeyboardBuffer KeyboardBuffer
      {
         get { return (KeyboardBuffer)GetValue(KeyboardBufferProperty); }
         set { SetValue(KeyboardBufferProperty, value); }
      }

      /// <summary>
      /// dp
      /// </summary>
      public static readonly DependencyProperty KeyboardBufferProperty =
                DependencyProperty.RegisterAttached("KeyboardBuffer", typeof(KeyboardBuffer), typeof(SessionView),
                        new UIPropertyMetadata(null, OnKeyboardBufferPropertyChanged));

      /// <summary>
      /// Moves both event subscriptions from the old buffer to the new one, so the view never
      /// listens to two buffers. Setting null unsubscribes and leaves nothing attached.
      /// </summary>
      private static void OnKeyboardBufferPropertyChanged(DependencyObject dependencyObject,
          DependencyPropertyChangedEventArgs args)
      {
         SessionView target = (SessionView)dependencyObject;

         KeyboardBuffer previous = (KeyboardBuffer)args.OldValue;
         if (previous != null)
         {
            previous.PreviewKeystroke -= target.OnPreviewKeyStroke;
            previous.KeystrokeAdded -= target.OnKeystrokeAdded;
         }

         KeyboardBuffer current = (KeyboardBuffer)args.NewValue;
         if (current != null)
         {
            // Seeds HasFocus at once, since OnIsKeyboardFocusWithinChanged only updates it on the
            // next focus change.
            current.HasFocus = target.IsKeyboardFocusWithin;
            current.PreviewKeystroke += target.OnPreviewKeyStroke;
            current.KeystrokeAdded += target.OnKeystrokeAdded;
         }
      }

      /// <summary>
      /// True while OnThreadIdle is subscribed to ComponentDispatcher.ThreadIdle; OnKeystrokeAdded
      /// checks it so the handler is added only once.
      /// </summary>
      private bool IsConnectedToThreadIdle{ get; set; }

      #endregion

      #region Keyboard focus

      /// <summary>
      /// Cached MultiSessionView ancestor; it stays null until the view is inside one.
      /// </summary>
      private UIElement m_TopLevelElement;

      /// <summary>
      /// Returns true when the keyboard focus is within the top level element or, while it is shown, the popup.
      /// </summary>
      public bool IsKeyboardFocusWithinThisOrPopup
      {
         get
         {
            // Focus inside the popup counts instead of focus in the main tree while the GUI view
            // is visible and its popup is shown.
            bool isFocusWithin = TopLevelElement.IsKeyboardFocusWithin;
            if (GuiView.Visibility == Visibility.Visible && GuiView.IsPopupVisible)
            {
               isFocusWithin = GuiView.Popup.IsKeyboardFocusWithin;
            }
            return isFocusWithin;
         }
      }

      private UIElement TopLevelElement
      {
         get
         {
            // The ancestor lookup is retried on each access until it succeeds, so a view checked
            // before it joins the tree can still find its MultiSessionView later.
            if (m_TopLevelElement == null)
            {
               m_TopLevelElement = this.FindParent<MultiSessionView>();
            }
            // Falls back to this view when there is no MultiSessionView ancestor.
            return m_TopLevelElement ?? this;
         }
      }

      #endregion

      #region IsClipboardAccessAllowed

      public bool IsClipboardAccessAllowed
      {
         get { return (bool)GetValue(IsClipboardAccessAllowedProperty); }
         set { SetValue(IsClipboardAccessAllowedProperty, value); }
      }

      /// <summary>
      /// Defaults to true; OnPreviewCanExecute reads it to block Copy, Cut and Paste.
      /// </summary>
      public static readonly DependencyProperty IsClipboardAccessAllowedProperty =
              DependencyProperty.Register("IsClipboardAccessAllowed", typeof(bool),
              typeof(SessionView), new FrameworkPropertyMetadata(true));

      #endregion

      #region IsOvertypeMode

      /// <summary>
      /// Gets or sets whether the session is in overtype mode, which means characters are overwritten 
      /// as opposed to inserted. The Insert key toggles this mode in most applications. It has no effect on
      /// button presses. See <see cref="VisualEditMask"/>.
      /// </summary>
      public bool IsOvertypeMode
      {
         get { return (bool)GetValue(IsOvertypeModeProperty); }
         set { SetValue(IsOvertypeModeProperty, value); }
      }

      /// <summary>
      /// Two-way by default so the toggle made by the Insert key in OnPreviewKeyStroke reaches a
      /// bound source.
      /// </summary>
      public static readonly DependencyProperty IsOvertypeModeProperty =
         DependencyProperty.Register("IsOvertypeMode", typeof(bool),
            typeof(SessionView), new FrameworkPropertyMetadata(
                  false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOvertypeModePropertyChanged));

      private static void OnIsOvertypeModePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
      {
         SessionView view = dependencyObject as SessionView;
         // Pushes the new mode to whichever element currently holds keyboard focus;
         // OnPreviewGotKeyboardFocus covers elements focused later.
         view?.UpdateOvertypeMode(Keyboard.FocusedElement);
      }
      #endregion

      #region PrintService

      /// <summary>
      /// <see cref="IPrintService"/>
      /// </summary>
      public IPrintService PrintService
      {
         get { return (IPrintService)GetValue(PrintServiceProperty); }
         set { SetValue(PrintServiceProperty, value); }
      }

      public static readonly DependencyProperty PrintServiceProperty =
          DependencyProperty.Register("PrintService", typeof(IPrintService),
          typeof(SessionView), new FrameworkPropertyMetadata(null, OnPrintServicePropertyChanged));

      /// <summary>
      /// Weak event handlers let a print service outlive this view without holding it in memory;
      /// the old service is detached before the new one is attached.
      /// </summary>
      private static void OnPrintServicePropertyChanged(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
      {
         SessionView view = (SessionView)dependencyObject;
         var oldPrintService = args.OldValue as IPrintService;
         if (oldPrintService != null)
         {
            WeakEventManager<IPrintService, PrintRequestEventArgs>.RemoveHandler(oldPrintService, "PrintRequested", view.OnPrintRequested);
         }

         var newPrintService = args.NewValue as IPrintService;
         if (newPrintService != null)
         {
            WeakEventManager<IPrintService, PrintRequestEventArgs>.AddHandler(newPrintService, "PrintRequested", view.OnPrintRequested);
         }
      }

      private void OnPrintRequested(object sender, PrintRequestEventArgs args)
      {
         // While the popup is shown, only the Grid around the active container is printed;
         // otherwise the whole enclosing SessionView is printed.
         Visual printVisual = GuiView.IsPopupVisible
             ? (Visual)GuiView.ActiveContainer.FindParent<Grid>()
             : (Visual)GuiView.ActiveContainer.FindParent<SessionView>();

         // Delegate to a Normal priority so we don't block any
         // other ongoing UI processing in the Dispatcher.
         Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
         {
             // The caption is passed as null when the request carries no screen.
             PrintHelper.PrintScreen(printVisual, 
                     args.Format, args.Screen, args.Screen?.Caption);
         }));

      }
      #endregion

      #region FocusService

      /// <summary>
      /// <see cref="IFocusService"/>
      /// </summary>
      public IFocusService FocusService
      {
         get { return (IFocusService)GetValue(FocusServiceProperty); }
         set { SetValue(FocusServiceProperty, value); }
      }

      public static readonly DependencyProperty FocusServiceProperty =
          DependencyProperty.Register("FocusService", typeof(IFocusService),
          typeof(SessionView), new FrameworkPropertyMetadata(null, OnFocusServicesPropertyChanged));

      /// <summary>
      /// Uses the same weak-event pattern as the print service, for FocusRequested.
      /// </summary>
      private static void OnFocusServicesPropertyChanged(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
      {
         SessionView view = (SessionView)dependencyObject;
         var oldFocusService = args.OldValue as IFocusService;
         if (oldFocusService != null)
         {
            WeakEventManager<IFocusService, EventArgs>.RemoveHandler(oldFocusService, "FocusRequested", view.OnFocusRequested);
         }

         var newFocusService = args.NewValue as IFocusService;
         if (newFocusService != null)
         {
            WeakEventManager<IFocusService, EventArgs>.AddHandler(newFocusService, "FocusRequested", view.OnFocusRequested);
         }
      }
      
      private void OnFocusRequested(object sender, EventArgs args)
      {
         // An open popup takes priority: activating it keeps focus out of the main screen
         // underneath.
         if (GuiView?.Popup?.IsOpen == true)
         {
            GuiView.Popup.Activate();
            return;
         }

         UIElement element = RetainFocusBehaviour.GetRetainedFocusedElement(this);
         // The retained element is reused only if it still lies inside this view; otherwise
         // AcquireFocus picks a target.
         if (element != null && this.IsAncestorOf(element))
         {
            Keyboard.Focus(element);
            return;
         }

         AcquireFocus();
      }

      #endregion

      #region Event handlers


      /// <summary>
      /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
      /// </summary>
      public override void OnApplyTemplate()
      {
         // The base call comes first so template parts are in place before handlers are attached
         // to them.
         base.OnApplyTemplate();

         GuiView.ScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
         if (GuiView?.Popup != null)
         {
            // The popup shares the view's focus handler, so focus moving into or out of the popup
            // also updates KeyboardBuffer.HasFocus.
            GuiView.Popup.IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
         }
      }

      private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // The buffer's focus state combines the view and popup through
         // IsKeyboardFocusWithinThisOrPopup.
         if (KeyboardBuffer != null)
            KeyboardBuffer.HasFocus = IsKeyboardFocusWithinThisOrPopup;
      }

      /// <summary>
      /// Sets Discard to false for key strokes that are left to the local UI instead of
      /// being buffered for the host.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnPreviewKeyStroke(object sender, KeyStrokeEventArgs e)
      {
         DebugSingleton.Trace(LogCategory.PF_KeyPresses, string.Format(
             "OnKeyListenerKeyStroke: Key={0}, VkCode={1} ScanCode={2} (IsDown={3}, IsSysKey={4}, Flags={5}, Time={6}, IsKeyboardFocusWithinThisOrPopup={7})",
             e.RawKeyInput.Key, e.RawKeyInput.VkCode, e.RawKeyInput.ScanCode, e.RawKeyInput.IsDown, e.RawKeyInput.IsSysKey, e.RawKeyInput.Flags, e.RawKeyInput.Time, IsKeyboardFocusWithinThisOrPopup));

         // Keys pressed while focus is elsewhere are left to the local UI; on the other return
         // paths Discard keeps the value the buffer passed in.
         if (!IsKeyboardFocusWithinThisOrPopup)
         {
            e.Discard = false;
            return; // buffer none of our business.
         }

         // Escape stays local whenever the message popup can be closed, so OnKeyStroke can close
         // it.
         if (e.RawKeyInput.Key == Key.Escape && CloseMessagePopupCommand.CanExecute(null))
         {
            DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, "'Escape' reserved for 'MessagePopup'.");
            e.Discard = false;
            return; // buffer none of our business -> Escape might close a popup
         }

         //
         // Handle overtype mode.
         //
         if (e.Modifiers == ModifierKeys.None)
         {
            // Insert with no modifiers toggles overtype mode on key-up only, so each press flips
            // the mode once. Discard is not changed here, so the key still goes to the buffer.
            if (e.RawKeyInput.Key == Key.Insert)
            {
               if (e.RawKeyInput.IsDown == false)
               {
                  IsOvertypeMode = !IsOvertypeMode;
                  DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, "Toggling insert");
               }
            }
         }

         // Shift+Enter stays local only on key-down and only inside a multi-line text box, where
         // it inserts a line break; in any other case Enter goes to the buffer.
         if (e.RawKeyInput.Key == Key.Return)
         {
            if (e.RawKeyInput.IsDown && e.Modifiers.HasFlag(ModifierKeys.Shift))
            {
               DependencyObject dependencyObject = Keyboard.FocusedElement as DependencyObject;
               if(dependencyObject != null) 
               {
                  // The view model is found through the nearest LookTextBox ancestor of the
                  // focused element, so focus on an inner part of the text box still matches.
                  var textBox = dependencyObject.FindParent<LookTextBox>()?.DataContext as TextBoxViewModel;
                  if (textBox != null && textBox.MultiLine)
                  {
                     e.Discard = false;
                     return;
                  }
               }
            }
         }
      }

      private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         // Uses the element about to receive focus, which is not yet Keyboard.FocusedElement at
         // this point.
         UpdateOvertypeMode(e.NewFocus);
      }

      /// <summary>
      /// This method exists to get rid of the debugging message:
      /// "ExecuteCommand cannot be called when CanExecute is false; see http://go.microsoft.com/fwlink/?LinkID=194921 for an explanation of CanExecute."
      /// again and again.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="args"></param>
      private void OnGotKeyboardFocus(object sender, RoutedEventArgs args)
      {
         // Acts only when this view itself receives focus; focus landing on a descendant bubbles
         // up here and is ignored.
         if (args.OriginalSource != this)
            return;

         if (IsEmulatorMode)
         {
            Keyboard.Focus(EmulatorView); // Focus the emulator.
            return;
         }

         DisplayManagerView displayManager = VisualHelper.FindVisualChild<DisplayManagerView>(this);
         // When the active container already has an active control, focus is left as it is.
         if (displayManager.ActiveContainer?.ActiveControl != null)
            return;
         
         IEnumerable<Control> tabbable = VisualHelper.FindTabbableChildren(ClientGrid);
         if (tabbable == null)
            return;
          
         // The first tabbable control in the client grid gets focus; with no candidates nothing is
         // focused.
         Control firstControl = tabbable.FirstOrDefault();
         firstControl?.Focus();
      }

      private void OnKeyStroke(object sender, KeyEventArgs e)
      {
         if (KeyboardBuffer == null)
            return;

         // Values outside the Key enumeration are ignored.
         if (!Enum.IsDefined(typeof(Key), e.Key))
            return; // We use Key.None in the repository as a special indicator, hence we ignore it here.

         if (e.Key == Key.None)
            return;

         // Escape key-down closes the message popup when possible and marks the event handled, so
         // the keystroke goes no further.
         if (DataContext is SessionViewModel && e.Key == Key.Escape && e.IsDown  &&  CloseMessagePopupCommand.CanExecute(this))
         {  // Closing the message popup via this command causes a dialog result of false. This is
            // the same as pressing escape the application.
            CloseMessagePopupCommand.Execute(this);
            e.Handled = true;
            return;
         }

         Key actualKey = e.Key;
         if (actualKey == Key.System)
         {
            // Alt combinations and F10 arrive as Key.System, with the real key in SystemKey, so
            // translation uses the real key.
            actualKey = e.SystemKey;
         }

         if (InputManager.Current.IsInMenuMode)
         {
            DebugSingleton.Trace (LogCategory.PF_KeyPresses, "    Menu mode detected...exiting");
            return; // Don't handle keystroke as AID key
         }
         
         if (!KeyboardBuffer.IsBusy)
         {
            // Sends on an AID key-down, on an F10 key-down (which arrives as a system key), or
            // when the handler is invoked with a null sender.
            if ((e.IsDown && KeyHelper.IsAidKey(actualKey))
               || e.RoutedEvent == Keyboard.KeyDownEvent && actualKey == Key.F10
               || sender == null )
            {
               // Shift state is read live from the keyboard; TranslateWindowsKey uses it to move
               // F1-F12 into the PF13-PF24 range.
               bool atLeastOneShiftkeyPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
               HostKey hostKey = TranslateWindowsKey(actualKey, atLeastOneShiftkeyPressed);
               // The default HostKey value is treated as no translation, so keys that map to it
               // are not sent.
               if (hostKey != default(HostKey) && AidKeyPressedCommand.CanExecute(hostKey))
               {
                  AidKeyPressedCommand.Execute(hostKey);
                  DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, $"AID key ({hostKey}) processed (in OnKeyStroke)");
                  // Marking the event handled stops further routing of the keystroke.
                  e.Handled = true;
               }
            }
         }
      }

      /// <summary>
      /// Makes sure queued keys will be drained at idle time, then lets a leading AID key skip the
      /// queue when the buffer allows it.
      /// </summary>
      private void OnKeystrokeAdded(object sender, EventArgs e)
      {
         if (!IsConnectedToThreadIdle)
         {
            IsConnectedToThreadIdle = true;
            ComponentDispatcher.ThreadIdle += OnThreadIdle;
         }

         if (InputManager.Current.IsInMenuMode == true)
         {
            DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, "OnKeystrokeAdded: In menu mode bypassing...");
            return;
         }

         // The bypass applies only when the queue holds something and the buffer is not already
         // busy.
         if (!KeyboardBuffer.IsEmpty && !KeyboardBuffer.IsBusy)
         {
            if (KeyboardBuffer.CanAidKeysBypassQueue)
            {
               KeyboardBuffer.QueueItem queueItem = KeyboardBuffer.Peek();
               if (queueItem != null)
               {
                  if (!KeyHelper.IsAidKey(queueItem.Key))
                  {
                     // A non-AID key at the head blocks the bypass, so keys queued ahead of an AID
                     // key are still sent in order by ProcessKey.
                     return; // only interested in AID Keys
                  }

                  // Dequeue the item.
                  KeyboardBuffer.QueueItem dequeuedItem;
                  // Removes the item just peeked so ProcessKey does not send it a second time.
                  KeyboardBuffer.TryDequeue(out dequeuedItem);
                  
                  if (queueItem.IsKeyDown)
                  {
                     // Shift is captured now, before the deferred call, so the state at dequeue
                     // time decides PF1-PF12 versus PF13-PF24.
                     bool shiftKeyPressed = 
                            Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                     
                     Dispatcher.BeginInvoke(new Action (() => { 
                        PreprocessAidKey(queueItem, shiftKeyPressed);
                     }));
                  }
                  else
                  {
                     // The key-up half of an AID key is consumed without sending anything.
                     DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, "AID key up key skipped.");
                  }
               }
            }
         }
      }

      /// <summary>
      /// Passes the key item to the host unless being processed already by a DataGrid so we don't get double input for AID keys.
      /// In case of shift key being pressed the key will not be passed (e.g. Shift+PageDown selects a range, not pages down)
      /// </summary>
      /// <param name="queueItem"></param>
      /// <param name="isShiftDown"></param>
      private void PreprocessAidKey(KeyboardBuffer.QueueItem queueItem, bool isShiftDown)
      {
         // With Shift held, page handling is skipped so selection gestures such as Shift+PageDown
         // are not taken as local paging.
         if (!isShiftDown && HandlePageUpDown(queueItem))
         {
            DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, "Processed by DataGrid.");
            return;
         }

         HostKey hostKey;
         // hostKey is used only when IsAidKey reports a match and the command accepts that key.
         if (IsAidKey(queueItem, isShiftDown, out hostKey) && AidKeyPressedCommand.CanExecute(hostKey))
         {
            AidKeyPressedCommand.Execute(hostKey);
            DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, $"AID key ({hostKey}) processed (in PreprocessAidKey)");
         }
      }

      /// <summary>
      /// Updates the desired client size.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         // ScrollChanged bubbles up from nested scroll viewers; only the main viewer's changes
         // count.
         if (e.OriginalSource != GuiView.ScrollViewer)
            return;

         // Example: ActualWidth 800 and viewer width 760 give horzOffset 40; an extent of 1000
         // yields contentWidth 1040, while an extent of 700 yields 740, and Math.Max keeps 800.
         double horzOffset = ActualWidth - GuiView.ScrollViewer.ActualWidth;
         double vertOffset = ActualHeight - GuiView.ScrollViewer.ActualHeight;

         double contentWidth = Math.Max(ActualWidth, GuiView.ScrollViewer.ExtentWidth + horzOffset);
         double contentHeight = Math.Max(ActualHeight, GuiView.ScrollViewer.ExtentHeight + vertOffset);

         // SetCurrentValue changes the value without replacing any binding set on
         // DesiredClientSize; rounding up avoids fractional sizes.
         SetCurrentValue(DesiredClientSizeProperty, new Size(Math.Ceiling(contentWidth), Math.Ceiling(contentHeight)));
      }

      /// <summary>
      /// Handles one queued key per idle pass, so other dispatcher work runs between keys; the
      /// subscription is dropped once the queue is empty.
      /// </summary>
      private void OnThreadIdle(object sender, EventArgs e)
      {
         ProcessKey();
         
         if (KeyboardBuffer.IsEmpty)
         {
            ComponentDispatcher.ThreadIdle -= OnThreadIdle;
            IsConnectedToThreadIdle = false;
         }
      }

      #endregion

      #region Overridden methods

      private void ProcessKey()
      {
         // Stops on an empty or busy buffer unless the buffer reports a priority AID key.
         if (KeyboardBuffer.IsEmpty || KeyboardBuffer.IsBusy)
            if (!KeyboardBuffer.ContainsPriorityAidKey)
               return;

         KeyboardBuffer.QueueItem queueItem;
         if (!KeyboardBuffer.TryDequeue(out queueItem))
         {
            return;
         }

         // Only key-downs are reported to PerformanceHelper, so each keystroke is counted once.
         if (queueItem.IsKeyDown)
         {
            PerformanceHelper.KeystrokeDequeued();
         }

         try
         {
            if (!InputManager.Current.IsInMenuMode)
            {
               bool atLeastOneShiftkeyPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
               HostKey hostKey;
               // An AID item is sent to the host on key-down and swallowed on key-up; in either
               // case it is not issued locally.
               if (IsAidKey(queueItem, atLeastOneShiftkeyPressed, out hostKey))
               {
                  if (queueItem.IsKeyDown)
                  {
                     AidKeyPressedCommand.Execute(hostKey);
                     DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, $"AID key ({hostKey}) processed (in ProcessKey)");
                  }
                  return; // Already submitted
               }
            }
            else
            {
               // In menu mode, AID handling is skipped and the key falls through to IssueKey like
               // any other key.
               DebugSingleton.Trace(LogCategory.PF_KeyPresses, LogLevel.Debug, "In menu mode. Ignoring AID key processing ... (in ProcessKey)");
            }

            // Invoke is synchronous: the key is issued at Background priority before ProcessKey
            // returns.
            Dispatcher.Invoke(() =>
            {
               KeyboardBuffer.IssueKey(queueItem);
            },
            DispatcherPriority.Background);
         }
         catch (Exception ex)
         {
            // A failure is only traced; the item has already been dequeued and is not requeued.
            DebugSingleton.Trace("Failed to send: " + ex.Message);
         }
      }

      private void UpdateOvertypeMode(IInputElement element)
      {
         // A null element, such as when nothing has focus, is skipped; the attached value is
         // written only when it differs from the session's mode.
         if (element != null)
         {
            if (InputHelper.GetOvertypeMode(element) != IsOvertypeMode)
            {
               InputHelper.SetOvertypeMode(element, IsOvertypeMode);
            }
         }
      }

      /// <summary>
      /// Focus goes first to a visible emulator, then, if focus is not already inside the client
      /// grid, to the first form, and as a last resort to this view.
      /// </summary>
      private void AcquireFocus()
      {
         if (EmulatorView.IsVisible)
         {
            Keyboard.Focus(EmulatorView); // Focus the emulator.
            return;
         }

         Grid clientGrid = ClientGrid;

         var visual = Keyboard.FocusedElement as Visual;
         if (visual == null || !clientGrid.IsAncestorOf(visual))
         {
            LookForm firstForm = this.FindVisualChild<LookForm>();
            if (firstForm != null)
            {
               // When the form contains a content placeholder, the placeholder's hosted form
               // becomes the focus target.
               var placeholder = firstForm.FindVisualChild<LookContentPlaceholder>();
               if(placeholder != null)
                  firstForm = placeholder.Form;
            }

            if (firstForm?.IsVisible == true)
            {
               // Focus moves forward into the form's first focusable element; if that leaves focus
               // outside the form, the form itself is focused.
               firstForm.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

               visual = Keyboard.FocusedElement as Visual;
               if (visual == null || !firstForm.IsAncestorOf(visual))
               {
                  Keyboard.Focus(firstForm);
               }
               return; // Focus moved into app
            }

            // No visible form exists, so this view takes focus and keystrokes go to the host.
            Keyboard.Focus(this); // Focus this SessionView to redirect key strokes to the host.
         }
      }

      private void OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // Only Copy, Cut and Paste are gated; marking the query handled stops other handlers from
         // re-enabling them.
         if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
         {
            if (!IsClipboardAccessAllowed)
            {
               e.CanExecute = false;
               e.Handled = true;
            }
         }
      }

      private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
      {
         if (e.Command == RuntimeCommands.KeyboardNewLine)
         {
            // KeyboardNewLine coming from a menu item is left to execute; from any other source it
            // is absorbed here.
            if (e.OriginalSource is MenuItem == false)
            {
               // Absorb event so we don't end up in Overtype mode, which is disabled when there is no focused element.
               // If SessionView has focus and we overtype-mode is on, we will enter Overtype mode.
               e.Handled = true;
            }
         }
      }

      private bool HandlePageUpDown(KeyboardBuffer.QueueItem e)
      {
         // Key.Prior and Key.Next are PageUp and PageDown; any other key is not handled here.
         if (e.Key != Key.Prior && e.Key != Key.Next)
         {
            return false; // PageUp/Dn specific
         }

         var element = Keyboard.FocusedElement as DependencyObject;
         if (element != null)
         {
            // Looks for the subfile around the focused element first, then for the first subfile
            // inside the enclosing form.
            LookSubfile subfile = element.FindParent<LookSubfile>();
            if (subfile == null)
            {
               LookForm form = element.FindParent<LookForm>();
               if (form != null)
               {
                  subfile = form.FindVisualChild<LookSubfile>();
               }
            }

            // True only when the subfile reports it handled the page key itself; PreprocessAidKey
            // then does not send it to the host.
            if (subfile?.HandleLocalPageUpDown(e.Key) == true)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Converts a Windows key to host key.
      /// </summary>
      /// <param name="windowsKey">The key code of the Windows key.</param>
      /// <returns>HostKey</returns>
      private static HostKey TranslateWindowsKey(Key windowsKey, bool isShiftDown)
      {
         // F1-F12 map to PF1-PF12, or to PF13-PF24 with Shift held down.
         if (Key.F1 <= windowsKey && windowsKey <= Key.F12)
         {
            // Example: F3 gives offset 2, so it maps to F3's virtual key (PF3) or, with Shift, F13
            // + 2 = F15's virtual key (PF15).
            int aidKey = windowsKey - Key.F1;
            if (!isShiftDown)
            {// PF1 - PF12
               return (HostKey)KeyInterop.VirtualKeyFromKey(Key.F1 + aidKey);
            }
            else
            {// PF13 - PF24
               return (HostKey)KeyInterop.VirtualKeyFromKey(Key.F13 + aidKey);
            }
         }

         // Every key outside F1-F12 is converted by KeyHelper.ToVKey and cast to HostKey directly.
         return (HostKey)KeyHelper.ToVKey(windowsKey);
      }
      #endregion Overridden methods
   }
}
