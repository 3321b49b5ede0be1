/*
 * Exposes machine facts such as screen metrics, DPI, host IP address, locale and user name, plus
 * methods that scripts can call, to the runtime as the "System" object. Most window and
 * application methods only log that they are unsupported and return. SendKeys coordinates with the
 * event queue and delegates to two virtual hooks that throw in this class, so derived classes
 * supply real key sending. SQL resolves a named repository connection into an OpenAccess data
 * source, Trace writes to the logger or to a file, and TriggerExternalEvent raises ExternalEvent.
 * Metadata is built once per type and shared by every instance.
 */
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Communications;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Resources;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.SYSTEM)]
    [ObjectName(SystemObjectName)]
    [IsSystemObject]
    public class SystemObject : ISystemObject, IObjectMetaInfoAccessor
    {
        public const string SystemObjectName = "System";
        public const int KSP_FROMMACRO = 3;

        #region Dependencies

        protected IDisplayManager DisplayManager { get; }
        protected IRuntimeEnvironment RuntimeEnvironment { get; }
        protected IEventQueue EventQueue { get; }
        protected IRepository Repository { get; }
        protected ILogger Logger { get; }

        #endregion

        /// <summary>
        /// Built once in the static constructor and returned by the explicit
        /// IObjectMetaInfoAccessor.ObjectMetaInfo, so all instances share one metadata object.
        /// </summary>
        private static ObjectMetaInfo StaticObjectMetaInfo { get; }

        static SystemObject()
        {
            StaticObjectMetaInfo = new ObjectMetaInfo(typeof(SystemObject));
        }

        /// <summary>
        /// The key queue is for derived objects that send keys themselves (this class refuses
        /// SendKeys without an application).
        /// </summary>
        public SystemObject(IDisplayManager displayManager, IRepository repository, IRuntimeEnvironment runtimeEnvironment, IEventQueue eventQueue, IKeyQueue keyQueue = null, ILoggerFactory loggerFactory = null)
        {
            DisplayManager = displayManager;
            Repository = repository;
            RuntimeEnvironment = runtimeEnvironment;
            // A null event queue is replaced by EmptyEventQueue.Default, so the EventQueue calls
            // below need no null checks.
            EventQueue = eventQueue ?? EmptyEventQueue.Default;
            // A missing factory falls back to NullLoggerFactory, so Logger is never null; all
            // messages use the System category.
            Logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger(LogCategory.System);
        }

        /// <summary>
        /// Does nothing unless events are being processed; otherwise it tells the current event
        /// that its context is about to change. SendKeys pairs it with UpdateRuntimeContext, which
        /// later passes the active screen as the new context.
        /// </summary>
        private void FlagContextWillChange()
        {
            if (!EventQueue.IsProcessingEvents) return;
            EventQueue.CurrentEventChangingContext();
        }

        private void UpdateRuntimeContext()
        {
            if (!EventQueue.IsProcessingEvents) return;
            EventQueue.CurrentEventNewContext(DisplayManager.ActiveScreen);
        }

        [PropertyCode(SystemPropertyCodes.Colors)]
        public virtual int Colors => SystemEnvironment.ColorDepth;

        [PropertyCode(SystemPropertyCodes.ComputerName)]
        public virtual string ComputerName => SystemEnvironment.ComputerName;

        [PropertyCode(SystemPropertyCodes.Cpu)]
        public virtual CPUConstants CPU => (CPUConstants)SystemEnvironment.CPU;

        [PropertyCode(SystemPropertyCodes.Dpi)]
        public virtual int DPI
        {
            get
            {
                // GetDC with a zero window handle gets the screen's device context, which is
                // released once the value has been read.
                var hDc = Win32Pinvoke.GetDC(IntPtr.Zero);
                var dpi = Win32Pinvoke.GetDeviceCaps(hDc, LOGPIXELSX);
                Win32Pinvoke.ReleaseDC(IntPtr.Zero, hDc);
                return dpi;
            }
        }

        [PropertyCode(SystemPropertyCodes.HorzRes)]
        public virtual int HorzRes => SystemEnvironment.HorizontalResolution;

        [PropertyCode(SystemPropertyCodes.IpAddr)]
        public virtual string InternetAddress
        {
            get
            {
                try
                {
                    // Prefers the first IPv4 address of the local host and falls back to the first
                    // address of any family. Any exception, including DNS failures, is rethrown as
                    // NewlookRuntimeException with the same message.
                    var host = Dns.GetHostEntry(Dns.GetHostName());
                    var ip = host.AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault()?.ToString();
                    if (ip == null)
                    {
                        ip = host.AddressList[0]?.ToString() ?? string.Empty;
                    }
                    return ip;
                }
                catch (Exception ex)
                {
                    throw new NewlookRuntimeException(ex.Message);
                }
            }
        }

        [PropertyCode(SystemPropertyCodes.LocaleId)]
        public virtual int LocaleID
        {
            get => (int)Locale.UserDefaultLCID;
        }

        [PropertyCode(SystemPropertyCodes.OsPlatform)]
        public virtual PlatformConstants OSPlatform => (PlatformConstants)SystemEnvironment.OSPlatform;

        [PropertyCode(SystemPropertyCodes.OsVersion)]
        public virtual double OSVersion => SystemEnvironment.OSVersion;

        [PropertyCode(SystemPropertyCodes.UserName)]
        public virtual string UserName => SystemEnvironment.UserName;

        [PropertyCode(SystemPropertyCodes.VertRes)]
        public virtual int VertRes => SystemEnvironment.VeriticalResolution;

        /// <summary>
        /// Capability index passed to GetDeviceCaps to read logical pixels per inch along the
        /// horizontal axis.
        /// </summary>
        private const int LOGPIXELSX = 88;

        /// <summary>
        /// Like the other methods that call TraceUnsupportedMethod, this only writes an info log
        /// entry and raises no error for the script.
        /// </summary>
        [NewlookMethod]
        public virtual void AppActivate(string app = "", int iWait = -1)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual string CaptureScreen(string filePath)
        {
            TraceUnsupportedMethod();

            // Unsupported, so no capture is made and an empty string is returned.
            return string.Empty;
        }

        [NewlookMethod]
        public ulong GetTickCount()
        {
            // GetTickCount64 gives milliseconds since system start as a 64-bit value, so it does
            // not wrap the way the 32-bit tick count does.
            return Win32Pinvoke.GetTickCount64();
        }


        [NewlookMethod]
        public virtual void Maximize(string app)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void Minimize(string app)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void MoveSize(string app, int x, int y, int iWidth, int iHeight)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void OpenHelp(string filename, int iCommand, int iContext)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void OpenHyperlink(string url, string bookmark = "")
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void PlaySound(int iSound, string filename, bool bWait)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void Restore(string app)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void RunApp(string target, string _params, string startIn, int iMode)
        {
            TraceUnsupportedMethod();
        }

        [NewlookMethod]
        public virtual void SendKeys(string app, string keys, bool wait)
        {
            // Any non-empty app name goes to SendKeysExternal, which here always throws
            // INVALID_APPNAME_SENDKEYS unless a derived class overrides it.
            if (!string.IsNullOrEmpty(app))
            {
                SendKeysExternal(app, keys, wait);
                return;
            }

            if (wait)
            {
                // Inside an OnRefresh or OnReceive event, whether for all registered control types
                // or for App, wait is forced to false. FlagContextWillChange still runs, but the
                // context is not refreshed afterward. For example, wait=true during OnReceive
                // gives SendKeysInternal(keys, false) and skips UpdateRuntimeContext.
                if (EventQueue.IsProcessingEvent("OnRefresh", ControlType.AllRegisteredControlTypes.ToString()) ||
                    EventQueue.IsProcessingEvent("OnReceive", ControlType.AllRegisteredControlTypes.ToString()) ||
                    EventQueue.IsProcessingEvent("OnRefresh", "App") ||
                    EventQueue.IsProcessingEvent("OnReceive", "App"))
                {
                    wait = false;
                }
                FlagContextWillChange();
            }

            // The base implementation throws NotSupportedException, so sending keys without an app
            // works only in derived classes.
            SendKeysInternal(keys, wait);

            if (wait)
            {
                UpdateRuntimeContext();
            }
        }

        protected virtual void SendKeysExternal(string app, string keys, bool wait)
        {
            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALID_APPNAME_SENDKEYS);
        }

        protected virtual void SendKeysInternal(string keys, bool wait)
        {
            throw new NotSupportedException();
        }


        [NewlookMethod]
        public virtual object SQL(string connectionString, string query)
        {
            Connection connection = null;
            if (string.IsNullOrEmpty(connectionString))
            {
                // The last argument is the 1-based position of the bad argument, so an empty
                // connection name reports "1" and an empty query reports "2".
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALID_ARG, "SQL", "1");
            }

            if (string.IsNullOrEmpty(query))
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALID_ARG, "SQL", "2");
            }

            try
            {
                // Matches on the exact connection name. When nothing matches, First throws, and
                // that exception, like any other from the lookup, becomes NO_SUCH_CONNECTION.
                connection = this.Repository.ConnectionManager.Connections.First(x => x.Name == connectionString);
                if (connection == null)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NO_SUCH_CONNECTION, connectionString);
                }
            }
            catch (Exception)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NO_SUCH_CONNECTION, connectionString);
            }

            try
            {
                // The data source is built on the runtime's dispatcher and handed back as a plain
                // object. Any exception during construction is reported as SQL_ERROR carrying the
                // query text.
                var webService = new OpenAccess.OpenAccessSqlWebServices(new HttpWebRequestHelperFactory(), connection);
                return new OpenAccess.OpenAccessSqlDataSource(RuntimeEnvironment.Dispatcher, webService, query, CancellationToken.None);
            }
            catch (Exception)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.SQL_ERROR, query);
            }
        }

        [NewlookMethod]
        public virtual void Trace(string filename, string message)
        {
            // An empty filename sends the message to the logger. A rooted path is written to as
            // given, and a relative path is first resolved by DataPathResolver.RelativeToAbsolute.
            if (string.IsNullOrEmpty(filename))
            {
                Logger.Info(message);
                return;
            }

            if (!string.IsNullOrEmpty(filename))
            {
                if (System.IO.Path.IsPathRooted(filename))
                {
                    DebugSingleton.TraceToFile(filename, message);
                }
                else
                {
                    DebugSingleton.TraceToFile(DataPathResolver.RelativeToAbsolute(filename), message);
                }
            }
        }

        [NewlookMethod]
        public void TriggerExternalEvent(string name, object value)
        {
            // The call is logged before the event is raised. Handlers then run synchronously on
            // the calling thread, and nothing happens when there are no subscribers.
            Logger.Info($"{nameof(TriggerExternalEvent)}(name: {name}, value: {value})");

            ExternalEvent?.Invoke(this, new ExternalEventArgs(name, value));
        }

        public event EventHandler<ExternalEventArgs> ExternalEvent;

        [NewlookMethod]
        public virtual void Wait(int iMilliseconds)
        {
            // Blocks the calling thread; -1 blocks indefinitely and other negative values make
            // Thread.Sleep throw ArgumentOutOfRangeException.
            Thread.Sleep(iMilliseconds);
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, giving "Method
        /// 'System.Minimize' unsupported." When a runtime context is current, the message names
        /// that context's runnable instead.
        /// </summary>
        private void TraceUnsupportedMethod([CallerMemberName]string caller = null)
        {
            var message = $"Method '{SystemObjectName}.{caller}' unsupported.";
            var context = RuntimeEnvironment.RuntimeManager.Current;
            if (context != null)
            {
                message = $"'{context.Runnable.Name}' attempted to call unsupported method '{SystemObjectName}.{caller}'.";
            }
            Logger.Info(message);
        }

        ObjectMetaInfo IObjectMetaInfoAccessor.ObjectMetaInfo => StaticObjectMetaInfo;

        /// <summary>
        /// The name is always the constant "System", matching the ObjectName attribute and the key
        /// used by SystemObjectExtensions.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => SystemObjectName;
    }
}
