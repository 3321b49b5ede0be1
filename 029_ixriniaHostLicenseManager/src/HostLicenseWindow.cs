/*
 * Hosts a hidden Win32 window that other processes talk to by message. Its window procedure passes
 * the calling process ID from lParam to HostLicenseCollection and returns the result as the
 * message result. On WM_CREATE it starts a 30-second timer and sets a named event so waiting
 * processes know the window exists; the timer posts a quit message once AnyActiveLicences reports
 * none. A hidden child edit control holds the last get request's error as JSON. Construct the
 * object, call Run to pump messages until quit, then call Dispose.
 */
using ixrinia.License;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ixrinia.HostLicenseManager
{
    public class HostLicenseWindow : IDisposable
    {
        /// <summary>
        /// Kept in a field so the delegate stays reachable while the window class holds a native
        /// function pointer to it; a collected delegate would leave that pointer invalid.
        /// </summary>
        private readonly WndProcDelegate m_WndProcDelegate;

        private HostLicenseCollection HostLicenseCollection { get; }

        /// <summary>
        /// Named, manual-reset and initially unset. Once set on WM_CREATE it stays set, because
        /// nothing here resets it.
        /// </summary>
        private EventWaitHandle AutoResetEvent { get; }

        public WindowHandle WindowHandle { get; }

        private IntPtr EditHandle { get; }

        private ILogger Logger { get; }

        /// <summary>
        /// Holds the atom from RegisterClassEx. It stays 0 when the class was already registered.
        /// </summary>
        private static ushort s_RegisteredClass = 0;

        public HostLicenseWindow(HostLicenseCollection hostLicenseCollection, ILogger logger)
        {
            HostLicenseCollection = hostLicenseCollection;

            Logger = logger;

            AutoResetEvent = new EventWaitHandle(false, EventResetMode.ManualReset, HostLicenseStaticConfiguration.HostlicenseEventName);

            m_WndProcDelegate = (IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) =>
            {
                switch (msg)
                {
                    // Handled while CreateWindowEx is still running, so the timer and the event
                    // are in place before the constructor returns.
                    case NativeMethods.WM_CREATE:
                        var dispatchTimer = new DispatcherTimer();
                        dispatchTimer.Tick += (sender, _) => OnTimer();
                        dispatchTimer.Interval = System.TimeSpan.FromSeconds(30);
                        dispatchTimer.Start();
                        AutoResetEvent.Set();
                        break;

                    // Each of the three custom message numbers calls one collection method with
                    // lParam as the process ID. Only the get request passes OnErrorCallback.
                    case 3524:
                        return new IntPtr(hostLicenseCollection.OnGetHostLicense(lParam.ToInt32(), OnErrorCallback));

                    case 3525:
                        return new IntPtr(hostLicenseCollection.OnFreeHostLicense(lParam.ToInt32()));

                    case 3526:
                        return new IntPtr(hostLicenseCollection.OnCheckHostLicense(lParam.ToInt32()));
                }

                return DefaultWindowProc(hWnd, msg, wParam, lParam);
            };

            // Registers the class if needed and creates a top-level window. A zero handle makes
            // WindowHandle throw, ending construction.
            WindowHandle = CreateHostLicenseWindow(Marshal.GetHINSTANCE(typeof(Program).Module), IntPtr.Zero, m_WndProcDelegate);

            // Create an edit control that is a child of the hidden window used to report the last error message to the HostLicense function.
            EditHandle = NativeMethods.CreateWindowEx(
                0,
                "EDIT",
                string.Empty,
                0x40000000, // WS_CHILD
                0, 0, 0, 0,
                WindowHandle.Handle,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero);
            // Failing to create the edit control aborts construction with ArgumentNullException.
            if (EditHandle == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(EditHandle));
            }
        }

        /// <summary>
        /// Ensures the locally owned window is destroyed and unregistered properly.
        /// </summary>
        public void Dispose()
        {
            this.WindowHandle.Dispose();
            this.AutoResetEvent.Dispose();
        }

        /// <summary>
        /// Runs every 30 seconds. When no recorded process is still running, the posted quit
        /// message makes GetMessage in Run return 0 and end the loop; because AnyActiveLicences
        /// answers true on error, a failing check keeps the process alive.
        /// </summary>
        private void OnTimer()
        {
            if (!HostLicenseCollection.AnyActiveLicences())
            {
                Logger.Info("Host License Manager posting quit message.");
                NativeMethods.PostQuitMessage();
            }
        }

        /// <summary>
        /// If the class is already registered for this instance, it is left as is and the passed
        /// delegate is not installed. Otherwise the class is registered with this delegate as its
        /// window procedure and no icon, cursor, background or menu.
        /// </summary>
        private void RegisterWindowProc(IntPtr hInstance, WndProcDelegate winProcDelegate)
        {
            var wcex = NativeMethods.WNDCLASSEX.Build();

            var className = HostLicenseStaticConfiguration.HostLicenseWindowClassName;

            if (NativeMethods.GetClassInfoEx(hInstance, className, ref wcex))
            {
                return; // already registered.
            }

            wcex.style = 0;
            wcex.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(winProcDelegate);
            wcex.cbClsExtra = 0;
            wcex.cbWndExtra = 0;
            wcex.hInstance = hInstance;
            wcex.hIcon = IntPtr.Zero;
            wcex.hCursor = IntPtr.Zero;
            wcex.hbrBackground = IntPtr.Zero;
            wcex.lpszMenuName = null;
            wcex.lpszClassName = className;
            s_RegisteredClass = NativeMethods.RegisterClassEx(ref wcex);
        }

        /// <summary>
        /// The WS_MINIMIZE style is used without WS_VISIBLE, so the window is created hidden.
        /// </summary>
        private WindowHandle CreateHostLicenseWindow(IntPtr hInstance, IntPtr hwndParent, WndProcDelegate wndProcDelegate)
        {
            RegisterWindowProc(hInstance, wndProcDelegate);

            return new WindowHandle(NativeMethods.CreateWindowEx(
               0,
               HostLicenseStaticConfiguration.HostLicenseWindowClassName,
               string.Empty,
               0x20000000, // WS_MINIMIZE
               0, 0, 30, 70,
               hwndParent,
               IntPtr.Zero,
               IntPtr.Zero,
               IntPtr.Zero));
        }

        /// <summary>
        /// Writes the exception chain as JSON into the edit control's text, or clears it when
        /// called with null after a successful request, so each get request replaces the previous
        /// result. For a HostException wrapping an IOException, the array holds two entries with
        /// the outer exception first.
        /// </summary>
        private void OnErrorCallback(Exception exception)
        {
            if (IntPtr.Zero != EditHandle)
            {
                if (exception != null)
                {
                    var result = JsonConvert.SerializeObject(new HostLicenseErrorDetails
                    {
                        Exception = Retrieve(exception).ToArray(),
                    });

                    NativeMethods.SetWindowText(EditHandle, result);
                }
                else
                {
                    NativeMethods.SetWindowText(EditHandle, string.Empty);
                }
            }

            // Follows the InnerException links from the outermost exception, yielding the type
            // name, message and stack trace of each.
            static System.Collections.Generic.IEnumerable<(string ExceptionType, string Message, string StackTrace)> Retrieve(Exception exception)
            {
                var current = exception;
                while (null != current)
                {
                    yield return (current.GetType().FullName, current.Message, current.StackTrace);
                    current = current.InnerException;
                }
            }
        }

        /// <summary>
        /// Pumps messages for every window on this thread until WM_QUIT. An exception raised while
        /// dispatching one message is logged, and the loop continues with the next.
        /// </summary>
        public void Run()
        {
            while (NativeMethods.GetMessage(out var msg, IntPtr.Zero, 0, 0) != 0)
            {
                try
                {
                    NativeMethods.TranslateMessage(ref msg);
                    NativeMethods.DispatchMessage(ref msg);
                }
                catch (Exception ex)
                {
                    Logger.Info("Unhandled Host License Manager exception while processing message.");
                    Logger.Info($"   msg={msg.message}, mp1={msg.wParam}, mp2={msg.lParam}");
                    Logger.Info($"   Exception: {ExceptionHelper.Messages(ex)}");
                }
            }
            Logger.Info("Exiting App");
        }

        /// <summary>
        /// Returns 1 only when the class is registered and UnregisterClass succeeds, otherwise 0.
        /// </summary>
        private int UnregisterLicMgr(IntPtr hInstance)
        {
            var wcex = NativeMethods.WNDCLASSEX.Build();
            var className = HostLicenseStaticConfiguration.HostLicenseWindowClassName;

            if (!NativeMethods.GetClassInfoEx(hInstance, className, ref wcex) || !NativeMethods.UnregisterClass(className, hInstance))
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// WM_DESTROY posts quit code 0, so destroying the window also ends Run. Every other
        /// message goes to DefWindowProc.
        /// </summary>
        private static IntPtr DefaultWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == NativeMethods.WM_DESTROY)
            {
                NativeMethods.PostQuitMessage(0);
                return IntPtr.Zero;
            }

            return NativeMethods.DefWindowProc(hWnd, msg, wParam, lParam);
        }
    }

    /// <summary>Defines a disposable handle used to manage a temporary Win32 window.</summary>
    public class WindowHandle : IDisposable
    {
        /// <summary>
        /// A zero handle is rejected, so a failed CreateWindowEx surfaces as ArgumentNullException.
        /// </summary>
        public WindowHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            this.Handle = handle;
        }

        /// <summary>
        /// Calls Dispose when the object is collected, so the handle is also passed to CloseWindow
        /// when Dispose was never called explicitly.
        /// </summary>
        ~WindowHandle()
        {
            this.Dispose();
        }

        /// <summary>The un-managed handle of the window.</summary>
        public IntPtr Handle { get; }

        /// <summary>Closes the window.</summary>
        public void Dispose()
        {
            NativeMethods.CloseWindow(this.Handle);
        }
    }
}
