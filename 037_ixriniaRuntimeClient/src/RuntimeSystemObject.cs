using System;
using System.Diagnostics;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.RuntimeClient.Interfaces;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The script "System" object of the runtime client: the window calls (AppActivate, Maximize,
	/// Minimize, Restore, MoveSize) act on the client's own window when no other application is
	/// named, keys go through the session's key queue, and links and programs are started by the
	/// shell.
	/// </summary>
	public class RuntimeSystemObject : SystemObject
	{
		private readonly Func<IRuntimeWindow> m_RuntimeWindow;
		private readonly IKeyQueue m_KeyQueue;

		public RuntimeSystemObject(Func<IRuntimeWindow> runtimeWindow, IDisplayManager displayManager, IRepository repository, IRuntimeEnvironment runtimeEnvironment, IEventQueue eventQueue, IKeyQueue keyQueue)
			: base(displayManager, repository, runtimeEnvironment, eventQueue, keyQueue)
		{
			m_RuntimeWindow = runtimeWindow;
			m_KeyQueue = keyQueue;
		}

		private IRuntimeWindow RuntimeWindow => m_RuntimeWindow?.Invoke();

		public override void AppActivate(string app = "", int iWait = -1)
		{
			if (string.IsNullOrEmpty(app))
			{
				RuntimeWindow?.ActivateWindow();
				return;
			}

			base.AppActivate(app, iWait);
		}

		public override void Maximize(string app)
		{
			SetWindowState(app, WindowState.Maximized, () => base.Maximize(app));
		}

		public override void Minimize(string app)
		{
			SetWindowState(app, WindowState.Minimized, () => base.Minimize(app));
		}

		public override void Restore(string app)
		{
			SetWindowState(app, WindowState.Normal, () => base.Restore(app));
		}

		public override void MoveSize(string app, int x, int y, int iWidth, int iHeight)
		{
			var window = RuntimeWindow;
			if (!string.IsNullOrEmpty(app) || window == null)
			{
				base.MoveSize(app, x, y, iWidth, iHeight);
				return;
			}

			window.WindowState = WindowState.Normal;
			window.Left = x;
			window.Top = y;
			window.Width = iWidth;
			window.Height = iHeight;
		}

		public override void OpenHyperlink(string url, string bookmark = "")
		{
			var target = string.IsNullOrEmpty(bookmark) ? url : url + "#" + bookmark;
			Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
		}

		/// <summary>
		/// Starts a program; iMode is the window mode (0 hidden, 2 minimized, 3 maximized, else normal).
		/// </summary>
		public override void RunApp(string target, string _params, string startIn, int iMode)
		{
			var startInfo = new ProcessStartInfo(target, _params ?? string.Empty)
			{
				UseShellExecute = true,
				WorkingDirectory = startIn ?? string.Empty,
				WindowStyle = iMode == 0 ? ProcessWindowStyle.Hidden : iMode == 2 ? ProcessWindowStyle.Minimized : iMode == 3 ? ProcessWindowStyle.Maximized : ProcessWindowStyle.Normal,
			};
			Process.Start(startInfo);
		}

		protected override void SendKeysInternal(string keys, bool wait)
		{
			m_KeyQueue.IssueKeys(keys, KSP_FROMMACRO, wait);
		}

		private void SetWindowState(string app, WindowState state, System.Action other)
		{
			var window = RuntimeWindow;
			if (!string.IsNullOrEmpty(app) || window == null)
			{
				other();
				return;
			}

			window.WindowState = state;
		}
	}
}
