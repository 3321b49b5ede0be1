/*
 * Hosts one web session's application runtime. Construction stores the shared resources, wraps the
 * settings per session and parses the query string. Applying the Set options reads
 * RuntimeEnvironment, which goes through Session, so the HttpSession is created lazily from
 * CreateDisplayManager, CreateRuntimeEnvironment and CreateStateManager. The state manager gets
 * RequestHandlerFactory to pick a request handler from the session thread state. Runtime errors
 * raised by the environment reach ShowRuntimeError, which shows a popup and turns the button
 * pressed into an error action.
 */
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Runtime;
using ixrinia.Utilities;
using System.Linq;
using System.Text;

namespace obderio.Web
{
	public class HttpApplicationInstance : ApplicationInstance
	{
		private const int CX_POPUP = 400;
		private const int CX_GAP = 10;
		private const int CY_GAP = 10;

		private const int CX_ICON = 32;
		private const int CY_ICON = 32;

		private const int CX_MESSAGE = 342;
		private const int CY_MESSAGE = 13;
		private const int CX_LONGBUTTON = 90;
		private const int CY_BUTTON = 25;

		private readonly ISessionRequestStateManager m_PredefinedStateManager;

		private HttpSession m_Session;
		private IProcessInputHandler m_ProcessInputHandler;

		/// <summary>
		/// Taken from the shared resources at construction.
		/// </summary>
		public override ixrinia.Repository.SidRepository Repository { get; }

		public new obderio.Web.Configuration.IHttpSettings Settings
		{
			get { return base.Settings as obderio.Web.Configuration.IHttpSettings; }
		}

		/// <summary>
		/// Settings and specific application configuration
		/// </summary>
		protected override ISettings InternalSettings { get; }

		protected override ixrinia.Communications.ICredentialsProvider CreateCredentialsProvider()
		{
			return new Helpers.GlobalCredentialsProvider(SharedSessionResources.Settings);
		}

		protected override ICommonUserConfiguration CreateCommonUserConfiguration()
			=> SharedSessionResources.Settings;

		private const int MB_ICONEXCLAMATION = 0x00000030;

		/// <summary>
		/// Adds a Continue button named "yesButton" and, 100 pixels to its right, an Abort button
		/// named "noButton". ShowRuntimeError checks for the name "yesButton" to let a macro
		/// continue.
		/// </summary>
		private void CreateContinueCloseSessionPopupContent(Screen popupScreen, ixrinia.Fields.IField iconField, int xOffset, int yOffset)
		{
			var button = popupScreen.Controls.Add("yesButton", ixrinia.Objects.ControlType.Button, "Continue", xOffset, yOffset, CX_LONGBUTTON, CY_BUTTON) as ixrinia.Fields.ICommandButtonField;
			button.OnClick = "OnYes";
			button.FontName = DEFAULT_FONT;

			var cancelButton = popupScreen.Controls.Add("noButton", ixrinia.Objects.ControlType.Button, "Abort", xOffset + 100, yOffset, CX_LONGBUTTON, CY_BUTTON) as ixrinia.Fields.ICommandButtonField;
			cancelButton.OnClick = "OnNo";
			cancelButton.FontName = DEFAULT_FONT;
		}

		/// <summary>
		/// Adds only the Abort button, "noButton", at the same offset it has in the two-button
		/// layout.
		/// </summary>
		private void CreateCloseSessionPopupContent(Screen popupScreen, ixrinia.Fields.IField iconField, int xOffset, int yOffset)
		{
			var button = popupScreen.Controls.Add("noButton", ixrinia.Objects.ControlType.Button, "Abort", xOffset + 100, yOffset, CX_LONGBUTTON, CY_BUTTON) as ixrinia.Fields.ICommandButtonField;
			button.OnClick = "OnNo";
			button.FontName = DEFAULT_FONT;
		}

		private System.Collections.Generic.List<QueryOption> QueryStringParameters { get; }

		private int Id { get; }
		private string SessionId { get; }

		private string DEFAULT_FONT = "Arial";

		public override IDispatcher Dispatcher { get; } = NullDispatcher.Instance;

		public HttpApplicationInstance(ixrinia.Recognition.ClientType clientType,
			ISharedSessionResources resources,
			System.Collections.Specialized.NameValueCollection queryStringCollection,
			int id,
			string sessionId,
			ixrinia.License.ILicenseProvider licenseProvider)
			: base(clientType)
		{
			// A null collection is rejected before anything is set; the state-manager overload
			// passes an empty collection instead.
			if (queryStringCollection == null)
				throw new System.NullReferenceException();

			SharedSessionResources = resources;

			Repository = resources.Repository;

			InternalSettings = new HttpSessionSettings(resources.Settings);
			// The parsed options are kept for the start request handler as well as for the Set
			// options applied below.
			QueryStringParameters = QueryOption.BuildListFromQueryString(queryStringCollection);

			Id = id;
			SessionId = sessionId;

			LicenseProvider = licenseProvider;
			// Runs last because reading RuntimeEnvironment creates the HttpSession, which is built
			// from SharedSessionResources, Id and SessionId as set above.
			ProcessSessionVariableOptions(QueryStringParameters);
		}

		public HttpApplicationInstance(ixrinia.Recognition.ClientType clientType,
			ISharedSessionResources resources,
			ISessionRequestStateManager stateManager,
			ixrinia.License.ILicenseProvider licenseProvider)
			: this(clientType, resources, new System.Collections.Specialized.NameValueCollection(), 0, "SessionId", licenseProvider)
		{
			// When this is non-null, CreateStateManager returns it in place of a new
			// HttpStateManager.
			m_PredefinedStateManager = stateManager;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// The session is owned by this instance and is disposed after the base has been
				// disposed.
				m_Session?.Dispose();
				m_Session = null;
			}
		}

		private ISharedSessionResources SharedSessionResources { get; }

		public HttpSession Session
		{
			get
			{
				if (m_Session == null)
				{
					// Created on first access and reused afterwards; the three Create methods are
					// passed as delegates rather than called here.
					m_Session = new HttpSession(ClientType, SharedSessionResources, Id, SessionId, CreateDisplayManager, CreateRuntimeEnvironment, CreateStateManager);
				}

				return m_Session;
			}
		}

		public static HttpSession CreateSession(ixrinia.Recognition.ClientType clientType,
			ISharedSessionResources resources,
			System.Collections.Specialized.NameValueCollection queryStringCollection,
			int id,
			string sessionId)
		{
			var instance = new HttpApplicationInstance(clientType, resources, queryStringCollection, id, sessionId, ixrinia.License.LicenseSingleton.LicenseProvider);
			// Only sessions created from a query string count against the licensed session count;
			// the state-manager overload leaves this flag unset.
			instance.Session.IsLicenseSessionCountConsumer = true;
			return instance.Session;
		}

		public static HttpSession CreateSession(ixrinia.Recognition.ClientType clientType, ISharedSessionResources resources,
			ISessionRequestStateManager stateManager)
		{
			var instance = new HttpApplicationInstance(clientType, resources, stateManager, ixrinia.License.LicenseSingleton.LicenseProvider);
			return instance.Session;
		}

		public override DynamicDisplayManager DisplayManager
		{
			// The `as` cast yields null if the session's display manager is of another type.
			get { return Session.DisplayManager as DynamicDisplayManager; }
		}

		public override ApplicationRuntimeEnvironment RuntimeEnvironment
		{
			get { return Session.RuntimeEnvironment as ApplicationRuntimeEnvironment; }
		}

		protected override ApplicationRuntimeEnvironment CreateRuntimeEnvironment()
		{
			var runtimeEnvironment = base.CreateRuntimeEnvironment();

			// Routes runtime errors raised by this environment to ShowRuntimeError.
			runtimeEnvironment.Error += OnError;

			return runtimeEnvironment;
		}

		private ISessionRequestStateManager CreateStateManager()
		{
			// A state manager given to the constructor wins; otherwise a new HttpStateManager is
			// built with RequestHandlerFactory.
			return m_PredefinedStateManager ?? new HttpStateManager(RuntimeEnvironment, RequestHandlerFactory);
		}

		private IProcessInputHandler ProcessInputHandler
		{
			// Built once on first use and then shared by every handler that RequestHandlerFactory
			// creates.
			get { return m_ProcessInputHandler ?? (m_ProcessInputHandler = new Utility.ProcessInputHandler(DisplayManager, EventQueue, KeyIssuer)); }
		}

		private ISessionRequestHandler RequestHandlerFactory(ISessionRequestStateManager stateManager, SessionThreadState state)
		{
			// None gets the start handler, which also receives the settings, repository and query
			// options. Exited gets the default handler, WaitingForInput gets the waiting handler,
			// and any other state throws InvalidOperationException.
			switch (state)
			{
				case SessionThreadState.None:
					return new SessionStartRequestHandler(stateManager, ProcessInputHandler, DisplayManager, RuntimeEnvironment, Settings, Repository, QueryStringParameters);
				case SessionThreadState.Exited:
					return new DefaultSessionRequestHandler(stateManager, ProcessInputHandler, DisplayManager, RuntimeEnvironment);
				case SessionThreadState.WaitingForInput:
					return new SessionRequestWaitingHandler(stateManager, ProcessInputHandler, DisplayManager, RuntimeEnvironment);
				default:
					throw new System.InvalidOperationException();
			}
		}

		private void ProcessSessionVariableOptions(System.Collections.Generic.List<QueryOption> queryOptionList)
		{
			var variableManager = RuntimeEnvironment.VariableManager;

			// Only Set options whose value splits into exactly two parts on a comma become
			// variables. "Color,Red" adds Color = "Red", while "A,B,C" or a value without a comma
			// is skipped.
			queryOptionList.Where(x => x.Type == QueryType.Set).Select(option => new { option, optionSplit = option.Value.Split(',') })
				.Where(e => e.optionSplit.Length == 2).Select(e => new { Name = e.optionSplit[0], Value = e.optionSplit[1] })
				.ForEach(arg => variableManager.Add(arg.Name, ixrinia.Objects.Value.From(arg.Value)));
		}

		private ISessionRequestStateManager StateManager
		{
			get { return Session.StateManager; }
		}

		protected override IClipboard CreateClipboard()
		{
			return new ixrinia.Utilities.InMemoryClipboard();
		}

		protected override DynamicDisplayManager CreateDisplayManager()
		{
			// The setting is taken as seconds, so a value of 5 becomes 5000 milliseconds.
			var DialogueTimeout = Settings.WaitForScreenDelay * 1000;
			var displayManager = base.CreateDisplayManager();
			displayManager.WaitForScreenDelayWhenBusy = System.TimeSpan.FromMilliseconds(DialogueTimeout);
			return displayManager;
		}

		protected override ApplicationObject CreateApplicationObject()
		{
			return new HttpAppObject(DisplayManager, HostInstance, StateManager, ScreenFactory, RuntimeEnvironment, LicenseProvider, Dispatcher, CreateFtpObject, CreateRpcObject, CreateTransactionPlayer, CreateDbConnectionObject);
		}

		protected override SystemObject CreateSystemObject()
		{
			return new HttpSysObject(DisplayManager, Repository, RuntimeEnvironment, EventQueue, KeyQueue);
		}

		/// <summary>
		/// Wraps the shared settings for one session. The command list is copied into a new
		/// CommandSettings, so additions for this session do not change the shared list. The other
		/// properties read, and where they have setters write, the shared object directly.
		/// </summary>
		private class HttpSessionSettings : obderio.Web.Configuration.IHttpSettings
		{
			private obderio.Web.Configuration.IHttpSettings SourceSettings { get; }
			private ICommandSettings SessionCommandSettings { get; }

			public HttpSessionSettings(obderio.Web.Configuration.IHttpSettings httpSettings)
			{
				SourceSettings = httpSettings;
				SessionCommandSettings = new CommandSettings()
				{
					MaxCommands = httpSettings.Commands.MaxCommands
				};

				// Copies each command name after the limit has been taken over from the shared
				// settings.
				foreach (string command in httpSettings.Commands)
				{
					SessionCommandSettings.Add(command);
				}
			}

			/// <inheritdoc /> 
			public IPreferenceSettings Preferences
			{
				get { return SourceSettings.Preferences; }
			}

			/// <inheritdoc /> 
			public IDisplaySettings Display
			{
				get { return SourceSettings.Display; }
			}

			/// <inheritdoc /> 
			public IGeneralSettings General
			{
				get { return SourceSettings.General; }
			}

			/// <inheritdoc /> 
			public ICommandSettings Commands
			{
				get { return SessionCommandSettings; }
			}

			/// <inheritdoc /> 
			public IKeyboardSettings Keyboard
			{
				get { return SourceSettings.Keyboard; }
			}

			/// <inheritdoc /> 
			public string SignonUsername
			{
				get { return SourceSettings.SignonUsername; }
				set { SourceSettings.SignonUsername = value; }
			}

			/// <inheritdoc /> 
			public string SignonPassword
			{
				get { return SourceSettings.SignonPassword; }
				set { SourceSettings.SignonPassword = value; }
			}

			/// <inheritdoc /> 
			public string ActiveSkin
			{
				get { return SourceSettings.ActiveSkin; }
				set { SourceSettings.ActiveSkin = value; }
			}

			/// <inheritdoc /> 
			public string[] AdminsList
			{
				get { return SourceSettings.AdminsList; }
				set { SourceSettings.AdminsList = value; }
			}

			/// <inheritdoc /> 
			public string ConnectionName
			{
				get { return SourceSettings.ConnectionName; }
				set { SourceSettings.ConnectionName = value; }
			}

			/// <inheritdoc /> 
			public int RedirectionDelay
			{
				get { return SourceSettings.RedirectionDelay; }
				set { SourceSettings.RedirectionDelay = value; }
			}

			/// <inheritdoc /> 
			public string StartupMacro
			{
				get { return SourceSettings.StartupMacro; }
				set { SourceSettings.StartupMacro = value; }
			}

			/// <inheritdoc /> 
			public string StartupOption
			{
				get { return SourceSettings.StartupOption; }
				set { SourceSettings.StartupOption = value; }
			}

			/// <inheritdoc /> 
			public string ShowImages
			{
				get { return SourceSettings.ShowImages; }
				set { SourceSettings.ShowImages = value; }
			}

			/// <inheritdoc /> 
			public string ShowFunctionkey
			{
				get { return SourceSettings.ShowFunctionkey; }
				set { SourceSettings.ShowFunctionkey = value; }
			}

			/// <inheritdoc /> 
			public int WaitForScreenDelay
			{
				get { return SourceSettings.WaitForScreenDelay; }
				set { SourceSettings.WaitForScreenDelay = value; }
			}

			/// <inheritdoc /> 
			public string WebServicesNamespace
			{
				get { return SourceSettings.WebServicesNamespace; }
				set { SourceSettings.WebServicesNamespace = value; }
			}

			/// <inheritdoc /> 
			public Credentials Credentials
			{
				get { return SourceSettings.Credentials; }
				set { SourceSettings.Credentials = value; }
			}
		}

		private ErrorAction OnError(RuntimeContext runtimeContext, RuntimeError runtimeError)
		{
			return ShowRuntimeError(runtimeContext, runtimeError);
		}

		private ErrorAction ShowRuntimeError(RuntimeContext runtimeContext, RuntimeError runtimeError)
		{
			// The popup has to wait for input. When waiting is not allowed, or the client is
			// standalone, the error fails silently and no popup is shown.
			if (!StateManager.WaitForInputAllowed)
				return ErrorAction.ERROR_ACTION_FAIL_SILENTLY;

			if (ClientType == ixrinia.Recognition.ClientType.Standalone)
				return ErrorAction.ERROR_ACTION_FAIL_SILENTLY;

			// Any runnable that is not an IScript is labelled "Macro" in the message.
			var runnableName = runtimeContext.Runnable is IScript ? "Script" : "Macro";

			var buffer = new StringBuilder();
			buffer.AppendLine("The following runtime-error has occured:");
			buffer.AppendLine();
			// Trailing newlines are trimmed so the description's own line breaks add no blank
			// lines before the error code.
			buffer.Append(runtimeError.Description.TrimEnd('\n'));
			buffer.AppendLine();
			// X08 pads the code to eight hex digits, so 255 prints as 0x000000FF.
			buffer.AppendFormat("Error Code: 0x{0:X08}", runtimeError.ErrorCode);
			buffer.AppendLine();
			buffer.AppendFormat(runnableName + ": " + runtimeError.RunnableName);
			buffer.AppendLine();

			if (runtimeContext.Runnable is Macro)
			{
				buffer.AppendFormat("Action: {0}", runtimeError.ActionName);
				buffer.AppendLine();
			}
			buffer.AppendFormat("Line number: {0}", runtimeError.LineNumber + 1);
			buffer.AppendLine();
			var errorMessage = buffer.ToString();

			var createDelegate = new CreatePopupContentDelegate(CreateContinueCloseSessionPopupContent);

			// Scripts get only the Abort button; macros get Continue and Abort.
			if (runtimeContext.Runnable is IScript)
			{
				createDelegate = new CreatePopupContentDelegate(CreateCloseSessionPopupContent);
			}

			var popupButtonPushed = DisplayManager.ShowPopup(StateManager, ScreenFactory, "Run-Time Error", errorMessage, MB_ICONEXCLAMATION, createDelegate);

			// Only a macro whose Continue button was pushed continues. Every other outcome returns
			// ERROR_ACTION_FAIL, including an empty name when no known control matched.
			if (runtimeContext.Runnable is Macro)
			{
				if (popupButtonPushed == "yesButton")
				{
					return ErrorAction.ERROR_ACTION_CONTINUE;
				}
			}

			return ErrorAction.ERROR_ACTION_FAIL;
		}
	}
}
