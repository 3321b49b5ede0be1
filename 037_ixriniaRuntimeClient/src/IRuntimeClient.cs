/*
 * Contract for a runtime client shown inside a session: its position, size, visibility and display
 * manager, events for shown screens, started and finished runnables, source edits on a break and
 * closing, and members to run a runnable, restore focus and reload settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

//ixrinia
using ixrinia.ApplicationContext;
using ixrinia.ApplicationContext.Session;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeClient : ISessionEvents
	{
		bool Activated { get; set; }
		Size DesiredClientSize { get; }
		int Left { get; set; }
		int Top { get; set; }
		int Width { get; set; }
		int Height { get; set; }
		Visibility Visibility { get; set; }
		IDisplayManager DisplayManager { get; }
		event EventHandler<ShowScreenEventArgs> ShowScreen;
		event EventHandler<RunnableEventArgs> RunnableStarted;
		event EventHandler<RunnableEventArgs> RunnableFinished;
		event EventHandler<BreakEventArgs> EditSource;
		event EventHandler<RuntimeClosedEventArgs> Closed;
		ViewModelBase OverlayView { get; set; }
		bool IsClosed { get; }
		/// <summary>
		/// Close reports its outcome as a bool, while ForceClose returns nothing; IsClosed can be
		/// read afterwards.
		/// </summary>
		void ForceClose();
		bool Close();
		bool IsDebuggingEnabled { get; set; }
		IRuntimeEnvironment RuntimeEnvironment { get; }
		bool StepIntoOnLoad { get; set; }
		string UserRunnable { get; set; }
		/// <summary>
		/// stepInto is passed with the runnable name; StepIntoOnLoad and UserRunnable are separate
		/// settable values.
		/// </summary>
		void Run(string runnable, bool stepInto);
		void RestoreFocus();
		void ReloadSettings();
	}
}
