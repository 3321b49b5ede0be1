// Stand-in for the native half of ixrinia.Win32RuntimeClient. The real half is a C++/CLI runtime container
// (emulator window plus script runtime) that is not in the tree. This plain managed replacement keeps the
// container's state in unmanaged memory, shows a child window saying the native runtime is not available,
// answers every status query with "not connected / idle", disables the runtime commands, and refuses the
// operations that need the native runtime (Open, Run, DebugRunnable, SavePS to a file) with a RuntimeHostException.
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Holds the per-host state in unmanaged memory: CurrentDebugState reads DebugState as an
	/// IDebugger.DebugState, and SetExitRequired sets ExitRequired to 1. BuildWindowCore writes a
	/// default value, so both start at 0.
	/// </summary>
	internal struct WpfRuntimeContainer { public int DebugState; public int ExitRequired; }
	/// <summary>
	/// DebugMode is set by the UnmanagedStaticInitialiser constructor and by _SetDebugMode.
	/// SettingsVersion starts at 0 and goes up by one on each _SettingsChanged call.
	/// </summary>
	public struct WpfStaticInitialiser { public uint DebugMode; public int SettingsVersion; }
	/// <summary>
	/// In this file these two types appear only as pointer targets: m_hwnd holds the window handle
	/// cast to HWND__*, and ScreenCapture._Delete frees a WpfScreenCaptureContainer* with
	/// FreeHGlobal.
	/// </summary>
	internal struct WpfScreenCaptureContainer { public int Unused; }
	internal struct HWND__ { public int Unused; }

	public unsafe partial class RuntimeHost
	{
		/// <summary>
		/// Used as the child window's text, inside Title, and as the start of every
		/// RuntimeHostException message; Open("a.rt") throws "The native runtime is not available.
		/// Cannot open a.rt".
		/// </summary>
		private const string NotAvailable = "The native runtime is not available.";

		/// <summary>
		/// Allocates the container, creates a 100 by 100 STATIC child window at the parent's
		/// origin, keeps its handle in m_hwnd and returns it wrapped with this object. _RShutdown
		/// and _Delete undo the window and the allocation separately.
		/// </summary>
		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			// AllocHGlobal does not initialise memory, so the next line writes a default struct
			// before anything reads DebugState. The block must be released with FreeHGlobal, which
			// _Delete does.
			m_pInstance = (WpfRuntimeContainer*)Marshal.AllocHGlobal(sizeof(WpfRuntimeContainer));
			*m_pInstance = new WpfRuntimeContainer();
			// A STATIC control shows its window name as text, so the child window displays
			// NotAvailable. WS_CHILD requires the parent handle, and no menu, module instance or
			// creation data is passed.
			IntPtr hwnd = CreateWindowEx(0, "STATIC", NotAvailable, WS_CHILD | WS_VISIBLE, 0, 0, 100, 100, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			m_hwnd = (HWND__*)hwnd;
			// The handler is empty, so every thread message passes through with handled left as it
			// was.
			ComponentDispatcher.ThreadFilterMessage += new ThreadMessageEventHandler(OnThreadFilterMessage);
			return new HandleRef(this, hwnd);
		}

		private void OnThreadFilterMessage(ref MSG msg, ref bool handled) { }
		private void OnReloadRules() { }
		private void OnReloadSettings() { }

		/// <summary>
		/// Destroys the child window at most once: m_hwnd is nulled, so a repeated call does
		/// nothing. The container memory is not touched here; _Delete frees it.
		/// </summary>
		private void _RShutdown(WpfRuntimeContainer* pInstance)
		{
			if (m_hwnd != null) { DestroyWindow((IntPtr)m_hwnd); m_hwnd = null; }
		}
		/// <summary>
		/// size is ignored; FreeHGlobal pairs with the AllocHGlobal in BuildWindowCore.
		/// </summary>
		private static void _Delete(WpfRuntimeContainer* pInstance, uint size) { Marshal.FreeHGlobal((IntPtr)pInstance); }
		/// <summary>
		/// These status queries never dereference the pointer, so they return false even for null.
		/// </summary>
		private static bool _IsDisplayConnected(WpfRuntimeContainer* p) => false;
		private static bool _IsPrinterConnected(WpfRuntimeContainer* p) => false;
		private static bool _IsDisplayBusy(WpfRuntimeContainer* p) => false;
		private static bool _IsPrinterBusy(WpfRuntimeContainer* p) => false;
		private static bool _IsSecureDisplayConnection(WpfRuntimeContainer* p) => false;
		private static bool _IsSecurePrinterConnection(WpfRuntimeContainer* p) => false;
		private static bool _IsMessageWaiting(WpfRuntimeContainer* p) => false;
		private static bool _IsKeyboardLocked(WpfRuntimeContainer* p) => false;
		private static bool _IsAutoSave(WpfRuntimeContainer* p) => false;

		/// <summary>
		/// Reads "Runtime (The native runtime is not available.)".
		/// </summary>
		public string Title => "Runtime (" + NotAvailable + ")";
		public bool HasPs => false;
		/// <summary>
		/// Each get returns a new empty array.
		/// </summary>
		public string[] ScreenRepositoryKey => new string[0];
		public bool IsBusyProcessingMessages => false;
		/// <summary>
		/// Only stores the flag in m_bIsDebuggingEnabled.
		/// </summary>
		public bool IsDebuggingEnabled { get { return m_bIsDebuggingEnabled; } set { m_bIsDebuggingEnabled = value; } }

		/// <summary>
		/// These four throw before doing any work, so callers must be ready to catch
		/// RuntimeHostException.
		/// </summary>
		public void Open(string fileName) { throw new RuntimeHostException(NotAvailable + " Cannot open " + fileName); }
		public void Run(string runnable, bool stepInto) { throw new RuntimeHostException(NotAvailable + " Cannot run " + runnable); }
		public void DebugRunnable(string runnable, bool stepInto) { throw new RuntimeHostException(NotAvailable + " Cannot debug " + runnable); }
		public void SavePS(string fileName) { throw new RuntimeHostException(NotAvailable + " Cannot save the screen"); }
		public void Activate() { }
		public void Deactivate() { }
		public void StopAutoSave() { }
		/// <summary>
		/// Before BuildWindowCore m_pInstance is null and the call is ignored; ExitRequired is the
		/// only container field written after allocation.
		/// </summary>
		public void SetExitRequired() { if (m_pInstance != null) m_pInstance->ExitRequired = 1; }
		public void ReloadBreakPoints(string runnable) { }

		// IDebugger: nothing runs without the native runtime, so the debugger stays inactive.
		public IDebugger.DebugState CurrentDebugState => m_pInstance != null ? (IDebugger.DebugState)m_pInstance->DebugState : IDebugger.DebugState.Inactive;
		/// <summary>
		/// The stepping and break calls change nothing, so CurrentDebugState keeps whatever
		/// DebugState the container holds (0 after allocation).
		/// </summary>
		public void Continue() { }
		public void Break() { }
		public void Stop() { }
		public void StepInto() { }
		public void StepOver() { }
		public void StepOut() { }
		public void RunTo(int line) { }
		/// <summary>
		/// Each call returns a fresh empty BreakPointInfo or an empty call stack.
		/// </summary>
		public BreakPointInfo _BreakPointInfo() => new BreakPointInfo();
		public CallStackEntry[] _CallStack() => new CallStackEntry[0];

		// Command handlers: the commands need the native runtime, so each is disabled.
		public void SavePS(object sender, ExecutedRoutedEventArgs e) { }
		public void ToggleView(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowConnect(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowDisconnect(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowDisplayProperties(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowPrinterProperties(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowMailStatus(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowErrorStatus(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowMessageHelp(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowPreviousMessage(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowNextMessage(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowTestRecorder(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowTestPlayer(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowTransactionRecorder(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowInspector(object sender, ExecutedRoutedEventArgs e) { }
		public void ShowLocalHelp(object sender, ExecutedRoutedEventArgs e) { }
		/// <summary>
		/// Setting CanExecute to false keeps each bound command disabled, so WPF does not route the
		/// Executed handlers above for these commands.
		/// </summary>
		public void CanSavePS(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanToggleView(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowConnect(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowDisconnect(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowDisplayProperties(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowPrinterProperties(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowMailStatus(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowErrorStatus(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowMessageHelp(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowPreviousMessage(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowNextMessage(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowTestRecorder(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowTestPlayer(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowTransactionRecorder(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }
		public void CanShowInspector(object sender, CanExecuteRoutedEventArgs e) { e.CanExecute = false; }

		/// <summary>
		/// Standard Win32 style bits, combined with OR in BuildWindowCore to make a visible child
		/// window.
		/// </summary>
		private const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000;
		/// <summary>
		/// CharSet.Unicode binds to CreateWindowExW, so className and windowName are passed as
		/// UTF-16.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(IntPtr hwnd);
	}

	public unsafe partial class UnmanagedStaticInitialiser
	{
		public UnmanagedStaticInitialiser(uint debugMode, string traceFilePath)
		{
			// Same pattern as RuntimeHost: the HGlobal block is filled with a struct holding only
			// the given debugMode (SettingsVersion 0), and _Delete frees it with FreeHGlobal.
			m_WpfStaticInitialiser = (WpfStaticInitialiser*)Marshal.AllocHGlobal(sizeof(WpfStaticInitialiser));
			*m_WpfStaticInitialiser = new WpfStaticInitialiser { DebugMode = debugMode };
			m_TraceFilePath = traceFilePath;
		}

		private readonly string m_TraceFilePath;
		public string AppPath { get; set; }
		public string DataPath { get; set; }

		private static void _SIShutdown(WpfStaticInitialiser* p) { }
		private static void _Delete(WpfStaticInitialiser* p, uint size) { Marshal.FreeHGlobal((IntPtr)p); }
		/// <summary>
		/// Writes through p without a null check, so p must be the pointer allocated in the
		/// constructor.
		/// </summary>
		private static void _SetDebugMode(WpfStaticInitialiser* p, uint mode) { p->DebugMode = mode; }
		/// <summary>
		/// For example, the first call moves SettingsVersion from 0 to 1.
		/// </summary>
		private static void _SettingsChanged(WpfStaticInitialiser* p) { p->SettingsVersion++; }
	}

	public unsafe partial class ScreenCapture
	{
		/// <summary>
		/// Shutdown does nothing; _Delete requires a pointer that came from AllocHGlobal.
		/// </summary>
		private static void _SCShutdown(WpfScreenCaptureContainer* p) { }
		private static void _Delete(WpfScreenCaptureContainer* p, uint size) { Marshal.FreeHGlobal((IntPtr)p); }
	}
}
