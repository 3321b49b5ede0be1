using System;
using ixrinia.Repository;
using ixrinia.Configuration;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.OpenAccess;

namespace ixrinia.ApplicationContext
{
	//-----------------------------------------------------------------------------------------------------
	/// <summary>
	/// Provide methods to host and manage the session and screen objects (forms).
	/// </summary>
	public class DynamicDisplayManager : DisplayManager
	{
		/// <summary>
		/// The display host session.
		/// </summary>
		private IDisplayHostSession m_DisplayHostSession;

		#region Update
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Updates the field using the specified virtual key and triggers any field/screen OnClick events.
		/// </summary>
		/// <param name="virtualKey">The virtual key to use when updating the field with the displayed value.</param>
		/// <param name="buddyField">Specify if a buddy field is present.</param>
		/// <param name="autoEnterField">Specify if the field is automatically entered.</param>
		/// <returns>True on success; False Otherwise.</returns>
		protected override bool Update(VirtualKey virtualKey, Field buddyField, Field autoEnterField)
		{
			Screen screen = ActiveScreen;

			// With no active screen there is nothing to update, and the base update is not called.
			if (screen == null)
				return false;

			// Screen variables are assigned before the base update sends input, so the shown
			// values are current when the key is processed.
			screen.AssignVariables();

			// Input mappings are recalculated only for open access screens, after variables are
			// assigned.
			if (screen.IsOpenAccessScreen)
				screen.CalculateOpenAccessInputMappings();

			return base.Update(virtualKey, buddyField, autoEnterField);
		}
		#endregion

		#region Class Properties
		/// <summary>
		/// Indicates whether the init events are triggered.
		/// </summary>
		bool m_TriggerEventEnabled = true;
		#endregion
		#region Constructors
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationContext.DynamicDisplayManager "/> class.
		/// </summary>
		/// <param name="repository">The repository.</param>
		/// <param name="settings">Setting object.</param>
		/// <param name="screenFactory">Screen factory.</param>
		/// <param name="dispatcher">Dispatcher.</param>
		/// <param name="eventQueue">Event queue.</param>
		/// <param name="loggerFactory">Logger factory.</param>
		/// <param name="recognitionConfiguration">Recognition configuration.</param>
		/// <param name="lazyDisplayHostSession">Lazy display host session.</param>
		public DynamicDisplayManager(SidRepository repository, ISettings settings, IScreenFactory screenFactory, 
			IDispatcher dispatcher, IEventQueue eventQueue, ILoggerFactory loggerFactory, RecognitionConfiguration recognitionConfiguration, Lazy<IOpenAccessDisplayHostSession> lazyDisplayHostSession) 
			: base(repository, settings, screenFactory, dispatcher, eventQueue, loggerFactory, recognitionConfiguration, lazyDisplayHostSession)	{ }
		#endregion
		#region Destructor
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Performs the work of disposing the <see cref="ApplicationContext.DynamicDisplayManager "/> modules.
		/// </summary>
		/// <param name="dispose">true if disposing; false Otherwise.</param>
		protected override void Dispose(bool dispose)
		{
			// The base is disposed first, then the session held here, which is cleared so a second
			// dispose skips it.
			base.Dispose(dispose);

			if (m_DisplayHostSession != null)
			{
				((IDisposable)m_DisplayHostSession).Dispose();
				m_DisplayHostSession = null;
			}
		}
		#endregion

		#region OpenMasterForm
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Opens the master form.
		/// </summary>
		/// <param name="scrnID">The ScreenID.</param>
		/// <returns>A Screen object.</returns>
		public override Screen OpenMasterForm(ScreenID scrnID)
		{
			// The base raises the init events (through InternalTriggerInitEvent) once it has
			// opened the master form.
			return base.OpenMasterForm(scrnID);
		}

		//---------------------------------------------------------------------------------------------
		/// <summary>
		/// Triggers the init event.
		/// </summary>
		/// <param name="screen">Screen object.</param>
		public void TriggerInitEvent(Screen screen, bool screenRefreshed = false)
		{
			// Dummy screens never raise events, and nothing is raised while a pop is in progress.
			if (screen.IsDummy || !m_TriggerEventEnabled)
				return;

			ApplicationObject applicationObject = ApplicationObjectExtensions.AppObject(((IParserEnvironment)screen.RuntimeEnvironment).Globals);

			screen.IsEventsEnabled = true;

			// Exactly one of open, refresh or receive is raised: open when the host screen has no
			// presentation space, refresh when the screen asks for it, receive otherwise.
			if (!screen.HostScreen.HasPS)
			{
				// The screen handler runs before the application-level handler; an abort from
				// either stops every later event, including resize.
				if (screen.TriggerEvent("OnOpen", screen.OnOpen) == TriggerResult.Aborted)
					return;

				if (EventQueue.TriggerEvent(applicationObject, ApplicationPropertyCodes.OnOpen) == TriggerResult.Aborted)
					return;
			}
			else if (screenRefreshed)
			{
				if (screen.TriggerEvent("OnRefresh", screen.OnRefresh) == TriggerResult.Aborted)
					return;

				if (EventQueue.TriggerEvent(applicationObject, ApplicationPropertyCodes.OnRefresh) == TriggerResult.Aborted)
					return;
			}
			else
			{
				if (screen.TriggerEvent("OnReceive", screen.OnReceive) == TriggerResult.Aborted)
					return;

				if (EventQueue.TriggerEvent(applicationObject, ApplicationPropertyCodes.OnReceive) == TriggerResult.Aborted)
					return;
			}

			// Resize is raised after whichever of open, refresh or receive ran, unless one of them
			// aborted.
			if (screen.TriggerEvent("OnResize", screen.OnResize) == TriggerResult.Aborted)
				return;

			EventQueue.TriggerEvent(applicationObject, ApplicationPropertyCodes.OnResize);
		}
		#endregion

		#region ProcessDialogBox
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Processes the dialog box in the same way as a screen.
		/// </summary>
		/// <param name="screen">The screen object to be added.</param>
		/// <param name="pushScreen">Indicates if the screen object already exists in the dialog boxes structure.</param>
		protected virtual void ProcessDialogBox(Screen screen, bool pushScreen)
		{
			// A dialog box goes through the base screen processing, so it is pushed like a screen;
			// init events are then raised by the ProcessScreen override below.
			ProcessScreen(screen, pushScreen);
		}
		#endregion

		#region ProcessScreen
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Processes the screen by setting it as the “Active” screen.
		/// </summary>
		/// <param name="screen">The screen object to be added.</param>
		/// <param name="pushScreen">Indicates if the screen object already exists in the screen structure.</param>
		protected override void ProcessScreen(Screen screen, bool pushScreen, bool destroyExistingPopups = true)
		{
			// The base sets the screen active before any event is raised, so handlers see it as
			// the active screen; it then raises the init events (InternalTriggerInitEvent).
			base.ProcessScreen(screen, pushScreen, destroyExistingPopups);
		}

		/// <summary>
		/// No init event is raised while a pop is in progress (see PopScreen).
		/// </summary>
		protected override void InternalTriggerInitEvent(Screen screen, bool screenRefreshed)
		{
			if (m_TriggerEventEnabled)
				base.InternalTriggerInitEvent(screen, screenRefreshed);
		}
		#endregion

		#region PopWindow
		//-----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Pops thw window.
		/// </summary>
		/// <returns>True on success; False otherwise.</returns>
		protected override bool PopScreen()
		{
			// While the base pops a screen, init events are suppressed so a screen re-shown by the
			// pop does not raise open, refresh, receive or resize; the finally block re-enables
			// them even if the pop throws.
			try
			{
				m_TriggerEventEnabled = false;

				return base.PopScreen();
			}
			finally
			{
				m_TriggerEventEnabled = true;
			}
		}
		#endregion
	}
}
