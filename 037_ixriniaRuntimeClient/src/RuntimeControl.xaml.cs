using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using Visual = System.Windows.Media.Visual;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interaction logic for RuntimeControl.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class RuntimeControl
    {
        private static IKeyIssuer KeyIssuer { get; } = new WindowsKeyIssuer();
        
        private bool m_ShiftKeyPressed;
        private bool IsConnectedToThreadIdle { get; set; }

        /// <summary>
        /// Gets or sets a boolean that determines if we are replaying a macro and should not check KeyChainInFocus
        /// </summary>
        private bool IsReplayingKeys { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether the Runtime Client is currently in emulator mode
        /// </summary>
        public bool IsEmulatorMode => EmulatorView.Visibility == Visibility.Visible;

        private KeyboardListener KeyListener { get; } = new KeyboardListener();

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeControl"/> class.
        /// </summary>
        public RuntimeControl()
        {
            InitializeComponent();

            IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
            PreviewGotKeyboardFocus += OnPreviewGotKeyboardFocus;
            KeyListener.KeyStroke += OnKeyListenerKeyStroke;
            PreviewKeyDown += OnPreviewKeyStroke;
            PreviewKeyUp += OnPreviewKeyStroke;
            GotFocus += OnGotFocus;
            KeyDown += OnKeyStroke;
            KeyUp += OnKeyStroke;


            CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecute);
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecuted);
        }

        /// <summary>
        /// Gets or sets a Command that will execute when an AID key is pressed - The AID is the Command argument
        /// </summary>
        public ICommand AidKeyPressedCommand
        {
            get => (ICommand) GetValue(AidKeyPressedCommandProperty);
            set => SetValue(AidKeyPressedCommandProperty, value);
        }
        public static readonly DependencyProperty AidKeyPressedCommandProperty = DependencyProperty.Register("AidKeyPressedCommand", typeof(ICommand), typeof(RuntimeControl));

        /// <summary>
        /// Gets or sets a boolean that determines whether popup menus can escape from bounds of parent window
        /// </summary>
        public bool ClipPopupBounds
        {
            get => (bool)GetValue(ClipPopupBoundsProperty);
            set => SetValue(ClipPopupBoundsProperty, value);
        }
        public static readonly DependencyProperty ClipPopupBoundsProperty = DependencyProperty.Register("ClipPopupBounds", typeof(bool), typeof(RuntimeControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the Command to dismiss the modal message popup box - CommandEventArgs is this convert.
        /// </summary>
        public ICommand CloseMessagePopupCommand
        {
            get => (ICommand)GetValue(CloseMessagePopupCommandProperty);
            set => SetValue(CloseMessagePopupCommandProperty, value);
        }
        public static readonly DependencyProperty CloseMessagePopupCommandProperty = DependencyProperty.Register("CloseMessagePopupCommand", typeof(ICommand), typeof(RuntimeControl));

        /// <summary>
        /// Gets or sets a boolean that determines whether the main display area should be dimmed when a modal message
        /// is being shown - This does not dim the entire form just the display are of the main form.
        /// </summary>
        public bool DimPopupBackground
        {
            get => (bool)GetValue(DimPopupBackgroundProperty);
            set => SetValue(DimPopupBackgroundProperty, value);
        }
        public static readonly DependencyProperty DimPopupBackgroundProperty = DependencyProperty.Register("DimPopupBackground", typeof(bool), typeof(RuntimeControl), new FrameworkPropertyMetadata(true));

        private static void OnIsClosedPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var runtimeControl = (RuntimeControl)dependencyObject;
            if (args.NewValue is bool isClosed && isClosed)
                runtimeControl.OnClosed();
        }

        /// <summary>
        /// Gets or sets a boolean that determines whether the runtime is closed to further input
        /// </summary>
        public bool IsClosed
        {
            get => (bool)GetValue(IsClosedProperty);
            set => SetValue(IsClosedProperty, value);
        }
        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register("IsClosed", typeof(bool), typeof(RuntimeControl), new FrameworkPropertyMetadata(false, OnIsClosedPropertyChangedCallback));

        /// <summary>
        /// Gets or sets Command that will start a console session if the client is currently switched to it
        /// </summary>
        public ICommand OpenConsoleCommand
        {
            get => (ICommand)GetValue(OpenConsoleCommandProperty);
            set => SetValue(OpenConsoleCommandProperty, value);
        }
        public static readonly DependencyProperty OpenConsoleCommandProperty = DependencyProperty.Register("OpenConsoleCommand", typeof(ICommand), typeof(RuntimeControl));

        private static void OnKeyboardBufferPropertyChanged(DependencyObject dependencyObject,
                                                            DependencyPropertyChangedEventArgs args)
        {
            var c = (RuntimeControl)dependencyObject;
            // The buffer's events are moved from the old instance to the new one. The new buffer
            // is given the current focus state so it matches without waiting for a focus change.
            if (args.OldValue is KeyboardBuffer oldValue)
                oldValue.KeystrokeAdded -= c.OnKeystrokeAdded;
            if (args.NewValue is KeyboardBuffer newValue)
            {
                // This copies the control's current focus state into the new buffer.
                newValue.HasFocus = c.IsKeyboardFocusWithin;
                newValue.KeystrokeAdded += c.OnKeystrokeAdded;
            }
        }
        
        /// <summary>
        /// Gets or sets the keyboard buffer attached property.
        /// </summary>
        public KeyboardBuffer KeyboardBuffer
        {
            get => (KeyboardBuffer)GetValue(KeyboardBufferProperty);
            set => SetValue(KeyboardBufferProperty, value);
        }

        /// <summary>
        /// The keyboard buffer attached property.
        /// </summary>
        public static readonly DependencyProperty KeyboardBufferProperty =
            DependencyProperty.RegisterAttached(
                "KeyboardBuffer",
                typeof(KeyboardBuffer),
                typeof(RuntimeControl),
                new UIPropertyMetadata(null, OnKeyboardBufferPropertyChanged));

        /// <summary>
        /// Gets or sets a boolean that determines whether we allow use of the clipboard
        /// </summary>
        public bool IsClipboardAccessAllowed
        {
            get => (bool)GetValue(IsClipboardAccessAllowedProperty);
            set => SetValue(IsClipboardAccessAllowedProperty, value);
        }
        public static readonly DependencyProperty IsClipboardAccessAllowedProperty = DependencyProperty.Register("IsClipboardAccessAllowed", typeof(bool), typeof(RuntimeControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets a boolean that determines whether we are in overtype mode
        /// </summary>
        public bool IsOvertypeMode
        {
            get => (bool)GetValue(IsOvertypeModeProperty);
            set => SetValue(IsOvertypeModeProperty, value);
        }
        public static readonly DependencyProperty IsOvertypeModeProperty = DependencyProperty.Register("IsOvertypeMode", typeof(bool), typeof(RuntimeControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOvertypeModePropertyChanged));

        private static void OnIsOvertypeModePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var control = dependencyObject as RuntimeControl;
            // Setting the property pushes the mode onto the element that currently has focus.
            // OnPreviewGotKeyboardFocus does the same for each newly focused element.
            control?.UpdateOvertypeMode(Keyboard.FocusedElement);
        }

        private static void OnPrintServicePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var c = (RuntimeControl) dependencyObject;
            // Weak subscriptions mean a long-lived print service does not keep this control alive.
            if (args.OldValue is IPrintService oldValue)
                WeakEventManager<IPrintService, PrintRequestEventArgs>.RemoveHandler(oldValue, "PrintRequested", c.OnPrintRequested);
            if (args.NewValue is IPrintService newValue)
                WeakEventManager<IPrintService, PrintRequestEventArgs>.AddHandler(newValue, "PrintRequested", c.OnPrintRequested);
        }

        private void OnPrintRequested(object sender, PrintRequestEventArgs args)
        {
            // With a popup showing, the grid holding the popup is printed. Otherwise the whole
            // control is printed.
            Visual printVisual = GuiView.IsPopupVisible
                ? VisualHelper.FindParent<Grid>(GuiView.ActiveContainer)
                : VisualHelper.FindParent<RuntimeControl>(GuiView.ActiveContainer);
            // ReSharper disable once RedundantArgumentDefaultValue
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() => { PrintHelper.PrintScreen(printVisual, args.Format, args.Screen, args.Screen.Caption); }));
        }

        /// <summary>
        /// Gets or sets the print service responsible for printing from within our runtime
        /// </summary>
        public IPrintService PrintService
        {
            get => (IPrintService) GetValue(PrintServiceProperty);
            set => SetValue(PrintServiceProperty, value);
        }
        public static readonly DependencyProperty PrintServiceProperty = DependencyProperty.Register("PrintService", typeof(IPrintService), typeof(RuntimeControl), new FrameworkPropertyMetadata(null, OnPrintServicePropertyChanged));

        /// <summary>
        /// This runs once IsClosed becomes true. It stops raw keyboard capture, detaches the idle
        /// replay, and clears any busy cursor override.
        /// </summary>
        private void OnClosed()
        {
            KeyListener.Dispose();
            if (IsConnectedToThreadIdle)
                ComponentDispatcher.ThreadIdle -= OnThreadIdle;
            Mouse.OverrideCursor = null;
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (KeyListener != null)
                KeyListener.HasFocus = IsKeyboardFocusWithin;
            if (KeyboardBuffer != null)
                KeyboardBuffer.HasFocus = IsKeyboardFocusWithin;
        }

        private bool OnKeyListenerKeyStroke(object sender, KeyboardListener.RawKeyEventArgs e)
        {
            DebugSingleton.Trace(TraceMode.Keyboard, "OnKeyListenerKeyStroke: Key={0}, VkCode={1} ScanCode={2} (IsDown={3}, IsSysKey={4}, Flags={5}, Time={6}, IsReplayingKeys={7})", e.Key, e.VkCode, e.ScanCode, e.IsDown, e.IsSysKey, e.Flags, e.Time, IsReplayingKeys);

            // Returning false lets the raw keystroke pass on untouched. Only keys arriving while
            // focus is inside this control are candidates for buffering.
            if (!IsKeyboardFocusWithin)
                return false;

            if (IsReplayingKeys)
                return false;

            // Escape is left alone while a message popup can be closed, so OnKeyStroke receives it
            // and closes the popup.
            if (e.Key == Key.Escape && CloseMessagePopupCommand.CanExecute(null))
                return false;

            return QueueUserKeystroke(e);
        }

        private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateOvertypeMode(e.NewFocus);
        }

        private void OnGotFocus(object sender, RoutedEventArgs args)
        {
            // Only focus landing on the control itself is redirected. Focus that bubbles up from a
            // child is left where it is.
            if (args.OriginalSource != this)
                return;

            if (IsEmulatorMode)
            {
                Keyboard.Focus(EmulatorView);
            }
            else
            {
                var container = this.FindVisualChild<DisplayManagerView>();

                // We set the focus on the field with focus if there is one
                if (container.ActiveContainer?.ActiveControl != null)
                    return;
                
                // If not we just focus the first focusable element.
                var foundElement = container.FindVisualChildren<Control>(element => element.Focusable && element.IsTabStop && element.Visibility == Visibility.Visible).FirstOrDefault();
                foundElement?.Focus();

            }

        }
    
        /// <summary>
        /// Pre-handler for key strokes that are not unknown
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event args</param>
        private void OnPreviewKeyStroke(object sender, KeyEventArgs e)
        {
            if (KeyboardBuffer == null)
                return;

            // We have to check that our key is a valid enumeration because of AID key type
            if (!Enum.IsDefined(typeof(Key), e.Key) || e.Key == Key.None)
                return;
        
            // The purpose of this is track if shift is being pressed in real-time. We
            // will then use that as a key modifier if need be.
            //
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
                m_ShiftKeyPressed = e.IsDown;
        }

        /// <summary>
        /// General handler for all key stokes.  Processing specific ones.
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event args</param>
        private void OnKeyStroke(object sender, KeyEventArgs e)
        {
            if (KeyboardBuffer == null)
                return;

            // We have to check that our key is a valid enumeration because of AID key type
            if (!Enum.IsDefined(typeof(Key), e.Key) || e.Key == Key.None)
                return;

            // If we have a modal popup message open close it if we get an ESCAPE KEY PRESS
            if (DataContext is RuntimeControlViewModel && e.Key == Key.Escape &&
                e.IsDown && CloseMessagePopupCommand.CanExecute(this))
            {
                CloseMessagePopupCommand.Execute(this);
                e.Handled = true;
                return;
            }

            // Obtain the true key we want to see - getting the system key if we need to
            var pressedKey = e.Key;
            // Alt combinations arrive as Key.System, and the real key is carried in SystemKey.
            if (pressedKey == Key.System)
                pressedKey = e.SystemKey;

            // Special case for ENTER key while in menu mode - just return and let it bubble up
            if (e.IsDown && pressedKey == Key.Return && InputManager.Current.IsInMenuMode)
            {
                DebugSingleton.Trace(TraceMode.Keyboard, "    Menu mode detected...exiting");
                return;
            }

            // For Key Aid we want the key being pressed...not the key being released. (But allow null senders to be OpenProcessing)
            if ((e.IsDown && pressedKey.IsAidKey()) || ((e.RoutedEvent == Keyboard.KeyDownEvent && pressedKey ==Key.F10)  || sender == null))
            {
                var keyValue = ToAidKey(pressedKey);
                // Keys with no host mapping, and commands that refuse the key, fall through
                // unhandled so normal WPF handling continues.
                if (keyValue != Fields.Key.UnknownButton && AidKeyPressedCommand.CanExecute(keyValue))
                {
                    // This will cause options like ALT-METHOD-OPTIONS to work
                    AidKeyPressedCommand.Execute(keyValue);
                    e.Handled = true;
                }
            }
        }
    
        /// <summary>
        /// This handles getting keys - buffering them when we are busy and then sending them off
        /// when we are not busy.  Reposnsible for holding a placeholder for the screen until
        /// the server responds.
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event args</param>
        private void OnKeystrokeAdded(object sender, EventArgs e)
        {
            // The flag stops the handler being attached more than once. OnClosed also reads it to
            // know whether to detach the handler.
            if (!IsConnectedToThreadIdle)
            {
                IsConnectedToThreadIdle = true;
                ComponentDispatcher.ThreadIdle += OnThreadIdle;
            }
            // Input priority gives an early attempt at sending the key. ThreadIdle catches
            // whatever is still queued while the host is busy.
            Dispatcher.BeginInvoke(new Action(ProcessKeys), DispatcherPriority.Input);
        }

        /// <summary>
        /// This runs every time the dispatcher goes idle while keys are pending. It unsubscribes
        /// itself once the buffer empties, and OnKeystrokeAdded subscribes again on the next key.
        /// </summary>
        private void OnThreadIdle(object sender, EventArgs e)
        {
            ProcessKeys();
            if (KeyboardBuffer.IsEmpty)
            {
                ComponentDispatcher.ThreadIdle -= OnThreadIdle;
                IsConnectedToThreadIdle = false;
            }
        }

        /// <summary>
        /// Sends the keys in the local keyboard queue.
        /// </summary>
        private void ProcessKeys()
        {
            // While a key is being issued, the events it raises can reenter here. Skipping those
            // calls stops the buffer being dequeued out of order.
            if (IsReplayingKeys)
                return;
        
            // Do we have any keyboard placeholders?...and which ones can we send?
            if (!KeyboardBuffer.IsEmpty)
            {
                KeyboardBuffer.QueueItem item;
                // This drains the buffer in FIFO order until TryDequeue returns null or an AID key
                // stops the loop.
                while ((item = KeyboardBuffer.TryDequeue()) != null)
                {
                    if (item.IsKeyDown)
                        PerformanceHelper.KeystrokeDequeued();

                    // We do not want to set focus to a field whenever we send an AID Key to the host...as this will
                    // possibly break the operation of F1, F10 etc. To fix this, check the KeyValue parameter
                    //
                    var isAidKey = item.Key != Key.None && item.Key.IsAidKey();
                
                    // Since we know that we have input ready to dump to host...We must make sure that the
                    // focus is in the right spot first...
                    if (!isAidKey)
                    {
                        // Non-AID keys must land in the field that held focus when they were
                        // typed. The retained element is used only if it is still inside this
                        // control; otherwise focus is placed by AcquireFocus.
                        var firstFocus = RetainFocusBehaviour.GetRetainedFocusedElement(this);
                        if (firstFocus != null && IsAncestorOf(firstFocus))
                            Keyboard.Focus(firstFocus);
                        else
                        {
                            AcquireFocus();
                        }
                    }

                    // Send a simple key...
                    try
                    {
                        // Setting this flag before issuing the key makes the low-level listener
                        // and ProcessKeys ignore the synthetic keystroke, so it is neither queued
                        // again nor replayed recursively. The finally block clears it even when
                        // issuing throws.
                        IsReplayingKeys = true;
                        item.IssueKey(KeyIssuer);
                    }
                    catch (Exception ex)
                    {
                        DebugSingleton.Trace("Failed to send: " + ex.Message);
                    }
                    finally
                    {
                        IsReplayingKeys = false;
                    }

                    //  If we had an AID key we should not continue sending away the unsent keys.  This will
                    //  cause a lock up condition on host.
                    //
                    if (isAidKey)
                        break; // there's nothing left...don't hang around.
                }
            }

        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void UpdateOvertypeMode(IInputElement element)
        {
            if (element != null)
            {
                // The element is written to only when its value differs, which avoids redundant
                // property change notifications.
                if (InputHelper.GetOvertypeMode(element) != IsOvertypeMode)
                    InputHelper.SetOvertypeMode(element, IsOvertypeMode);
            }
        }

        /// <summary>
        /// Focus keyboard on either the terminal or a host window
        /// </summary>
        private void AcquireFocus()
        {
            if (EmulatorView.IsVisible)
            {
                Keyboard.Focus(EmulatorView);
                return;
            }

            var clientGrid = ClientGrid;
            var focusedVisual = Keyboard.FocusedElement as Visual;

            // If focus is already somewhere inside the client grid, it is left there.
            if (focusedVisual != null && clientGrid.IsAncestorOf(focusedVisual)) return;


            // Find the first host window..
            LookForm window = this.FindVisualChild<LookForm>();
            if (window != null)
            {
                // A placeholder inside the window stands in for the form that actually receives
                // focus.
                var placeholder = window.FindVisualChild<LookContentPlaceholder>();
                if (placeholder != null)
                    window = placeholder.Form;
            }

            if (window?.IsVisible == true)
            {
                // Focus first moves to the next tab stop in the window. If that lands outside the
                // window, the window itself takes focus instead.
                window.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                focusedVisual = Keyboard.FocusedElement as Visual;
                if (focusedVisual != null && window.IsAncestorOf(focusedVisual)) return;

                Keyboard.Focus(window);
                return;
            }

            // This is the last resort when neither the emulator nor a visible host window is
            // available.
            Keyboard.Focus(this);
        }

        #region Command Routing
        
        /// <summary>
        /// Pre handler to suppress Clipboard usage
        /// </summary>
        private void OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy, cut and paste are all blocked at the preview stage when clipboard access is
            // denied, so their commands are disabled everywhere inside the control.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                if (!IsClipboardAccessAllowed)
                {
                    e.CanExecute = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Preview handler to stop default behaviour on certain commands
        /// </summary>
        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // When pressing ENTER on a menu item key board's KeyboardNewLine command may be caught here, default behaviour is to activate menu item (Click)
            if (e.Command == RuntimeCommands.KeyboardNewLine && !(e.OriginalSource is MenuItem))
                e.Handled = true;
        }
        #endregion

        #region KeyStroke Handling

        /// <summary>
        /// There is a problem in WPF where key down won't fire for certain keys
        /// Like VK_F10, VK_MENU, VL_HELP etc.  So we need to check API directly to get
        /// if the key is really down and what the last key was
        /// </summary>
        private bool QueueUserKeystroke(KeyboardListener.RawKeyEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
                return false;

            // Modifier keys are tracked by the buffer rather than queued as ordinary keystrokes.
            var bModifierKey = KeyboardBuffer.IsModifierKey(e.Key);
            // The most recent key-down is recorded even for modifiers. A modifier press itself is
            // never queued, because its state is applied when the translated keys are issued.
            if (e.IsDown)
            {
                KeyboardBuffer.LastKeyDown = e.Key;
                if (bModifierKey)
                    return false;
            }
            else if (e.IsDown == false && bModifierKey)
            {
                KeyboardBuffer.ModifierKeyReleased(e.Key);
            }

            var result = KeyboardBuffer.TranslateMappedKeyStroke(e);
            if (result)
            {
                // A mapped modifier release has been consumed by the buffer, but it is reported as
                // not handled so the release still reaches the rest of the system.
                if (!e.IsDown && bModifierKey)
                    return false;

                return true;
            }
            
            // This section handles NumLock, Capital Lock, ScrollLock
            result = KeyboardBuffer.TranslateWindowsKeys(e);
            if (result)
                return true;

            // Insert flips overtype mode on key-up only, so one press toggles once. The key-down
            // is swallowed as well, so the element never sees Insert.
            if (e.Key == Key.Insert)
            {
                if (!e.IsDown)
                    IsOvertypeMode = !IsOvertypeMode;
                return true;
            }

            // When the host is idle and nothing is waiting, the key is not buffered and goes
            // through normal WPF input. Once anything is queued, every later key is queued as
            // well, so typed order is kept across a busy period.
            if (!KeyboardBuffer.IsBusy && KeyboardBuffer.IsEmpty)
                return false;

            if (DebugSingleton.IsTraceModeEnabled(TraceMode.Keyboard))
            {
                if (KeyboardBuffer.IsBusy)
                    DebugSingleton.Trace(TraceMode.Keyboard, "    We are queuing this because host is BUSY");
                else if (!KeyboardBuffer.IsEmpty)
                    DebugSingleton.Trace(TraceMode.Keyboard, "    We are queuing this because buffer is NOT EMPTY");
            }

            KeyboardBuffer.Add(e);
            return true;
        }

        private Fields.Key ToAidKey(Key key)
        {
            var keyValue = Fields.Key.UnknownButton;
            if (key >= Key.F1 && key <= Key.F12)
            {
                // Here we do a base conversion on the key value offset...Checking if windows shift key for AID keys over F12
                var offset = key - Key.F1;
                // F1..F12 map onto a run of consecutive host keys, shifted by 12 while Shift is
                // held: Shift+F3 gives offset 2 and so PF13 + 2 = PF15, plain F3 gives PF1 + 2 =
                // PF3. This assumes the VKey values for PF1..PF24 are contiguous.
                keyValue = m_ShiftKeyPressed ? (Fields.Key)(VKey.PF13 + offset) : (Fields.Key)(VKey.PF1 + offset);
            }
            else if (key.IsAidKey())
            {
                keyValue = (Fields.Key) KeyHelper.ToVKey(key);
            }
            return keyValue;
        }
        #endregion
    }
}
