/*
 * A WPF HwndHost that embeds a native runtime container held in m_pInstance and reports its
 * connection and busy state as bool properties backed by native calls. The debugger and runnable
 * events are raised through protected raise_ methods. Teardown is split: DestroyWindowCore shuts
 * down and frees the container, then leaves the pointer null. Dispose detaches the thread message
 * filter before base disposal.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
namespace ixrinia.RuntimeClient
{
	public unsafe partial class RuntimeHost
		: HwndHost, IKeyboardInputSink, IDebugger, System.ComponentModel.INotifyPropertyChanged
	{
		#region Construction/Destruction

		/// <summary>
		/// Starts with no native container and no window. The emulator defaults to on, while
		/// debugging, step-into-on-load and overtype default to off.
		/// </summary>
		public RuntimeHost()
    : base()
		{
			m_pInstance = null;
			m_hwnd = null;
			m_bIsDebuggingEnabled = false;
			m_bStepInto = false;
			m_bEnableEmulator = true;
			m_bOverTypeMode = false;
		}

        /// <summary>
        /// Detaches OnThreadFilterMessage from the thread-wide ComponentDispatcher filter. The
        /// static event would otherwise keep this host reachable and receiving thread messages.
        /// </summary>
        void CleanupShutdownHooks()
		{
			ComponentDispatcher.ThreadFilterMessage -= new ThreadMessageEventHandler(OnThreadFilterMessage);
		}

        #endregion

        #region Public Methods and Properties
		/// <summary>
		/// Write-only: there is no getter, so the value can be assigned but not read back through
		/// this property.
		/// </summary>
		public String IniFile
		{
			set { m_IniFile = value; }
		}

		public String StartupRunnable
		{
            get { return this.m_StartupRunnable; }
            set { this.m_StartupRunnable = value; }
		}
		
		public string ConnectionName
		{
            get { return this.m_ConnectionName; }
            set { this.m_ConnectionName = value; }
		}

		/// <summary>
		/// Like the other status getters down to IsKeyboardLocked, this passes m_pInstance straight
		/// to the native query with no null test. U1 marshals the result as a one-byte bool.
		/// </summary>
		public bool IsDisplayConnected
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsDisplayConnected(this.m_pInstance); }
		}
		
		public bool IsPrinterConnected
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsPrinterConnected(this.m_pInstance); }
		}
		
		public bool IsDisplayBusy
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsDisplayBusy(this.m_pInstance); }
		}
		
		public bool IsPrinterBusy
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsPrinterBusy(this.m_pInstance); }
		}
		
		public bool IsSecureDisplayConnection
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsSecureDisplayConnection(this.m_pInstance); }
		}
		
		public bool IsSecurePrinterConnection
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsSecurePrinterConnection(this.m_pInstance); }
		}
		
		public bool IsMessageWaiting
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsMessageWaiting(this.m_pInstance); }
		}
		
		public bool IsKeyboardLocked
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _IsKeyboardLocked(this.m_pInstance); }
		}
		
		/// <summary>
		/// Answered from the managed field m_bOverTypeMode, which the constructor sets to false; no
		/// native call is made.
		/// </summary>
		public bool IsOverType
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_bOverTypeMode; }
		}
		
		public bool IsAutoSave
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				// Returns false instead of querying the native side when no container exists, e.g.
				// right after construction or after DestroyWindowCore clears the pointer.
				if (null != m_pInstance)
				{
					return _IsAutoSave(this.m_pInstance);
				}
				return false;
		    }
		}
		
		/// <summary>
		/// True exactly while m_pInstance is non-null.
		/// </summary>
		public bool IsRuntimeLoaded
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return ((null != m_pInstance) ? true : false); }
		}

		public void ReloadRules()
		{
			OnReloadRules();
		}

		public void ReloadSettings()
		{
			OnReloadSettings();
		}

		// section:properties
		virtual public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Invokes subscribers with the given sender and args, and does nothing when none are
		/// attached. FirePropertyChanged calls this with the host itself as sender.
		/// </summary>
		protected virtual void raise_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(sender, e);

		}

		// section:command handlers
		public void CanShowLocalHelp (Object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// The help command is enabled only while a native container exists, which is the same
			// test IsRuntimeLoaded uses.
			if (null == m_pInstance)
			{
				e.CanExecute = false;
            }
            else
            {
				e.CanExecute = true;
		    }
		}


		// section:properties
		virtual public bool StepIntoOnLoad
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.m_bStepInto; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { this.m_bStepInto = value; }
         }
		
		// section:properties
		virtual public bool EnableEmulator
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.m_bEnableEmulator; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { this.m_bEnableEmulator = value; }
		}

		// section:events
		virtual public event IDebugger.StateChangedHandler StateChanged;
		/// <summary>
		/// Each raise_ method uses ?. so it is a no-op without handlers. Handlers run synchronously
		/// on the calling thread.
		/// </summary>
		protected virtual void raise_StateChanged(IDebugger.DebugState state)
		{
			StateChanged?.Invoke(state);
        }

		// section:events
		virtual public event IDebugger.BreakHandler BreakOccured;
		protected virtual void raise_BreakOccured(BreakPointInfo info)
		{
			BreakOccured?.Invoke(info);
		}

		// section:events
		virtual public event IDebugger.EditSourceHandler EditSource;
		protected virtual void raise_EditSource(BreakPointInfo info)
		{
			EditSource?.Invoke(info);
		}

		// section:events
		virtual public event RunnableStartedHandler RunnableStarted;
		protected virtual void raise_RunnableStarted(String runnable)
		{
			RunnableStarted?.Invoke(runnable);
		}

		// section:events
		virtual public event RunnableFinishedHandler RunnableFinished;
		protected virtual void raise_RunnableFinished(String runnable)
		{
			RunnableFinished?.Invoke(runnable);
		}


		// Section:overrides

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			// The pointer is copied and the field cleared before native shutdown. IsRuntimeLoaded
			// and the null-aware members therefore already report no runtime while _RShutdown and
			// _Delete run, and a second call finds null and does nothing.
			WpfRuntimeContainer * pInstance = this.m_pInstance;
			if (pInstance != null)
			{
				m_pInstance = null;
				if (pInstance != null)
				{
					_RShutdown(pInstance);
					// We don't actually call 'delete pInstance', because the C++ destructor
					// for WpfRuntimeContainer does nothing that couldn't be done now.
					_Delete(pInstance, 8u);
				}
			}
		}
		
        #endregion
        protected void FirePropertyChanged(string propertyName)
		{
            raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
		
		#region Destruction

        /// <summary>
        /// Lets corrupted-state exceptions reach handlers in this method. When disposing, the hook
        /// cleanup sits in try so base.Dispose(true) still runs if it throws. The finalizer path
        /// skips the hooks and passes false to the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
				    CleanupShutdownHooks();
				}
				finally
				{
					base.Dispose(true);
				}
				
			}
			else
				base.Dispose(false);

        }

        #endregion

        #region Delegates

        /// <summary>
        /// Both delegates receive a runnable name and type the RunnableFinished and RunnableStarted
        /// events.
        /// </summary>
        public delegate void RunnableFinishedHandler(string runnable);
        public delegate void RunnableStartedHandler(string runnable);

        #endregion

        #region Fields

        /// <summary>
        /// Native runtime container owned by this host. It is null after construction and again
        /// after DestroyWindowCore, and every null-aware member keys off it.
        /// </summary>
        private WpfRuntimeContainer* m_pInstance;
        private HWND__* m_hwnd;
        private String m_IniFile;
        private String m_StartupRunnable;
        private String m_ConnectionName;
        private bool m_bIsDebuggingEnabled;
        private bool m_bStepInto;
        private bool m_bEnableEmulator;
        private bool m_bOverTypeMode;

        #endregion
    }
}
