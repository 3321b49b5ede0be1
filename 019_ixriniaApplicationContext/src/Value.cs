using System;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Determine if a connection already exists in the list of connections.
	/// </summary>
	public enum AlreadyConnected
	{
		/// <summary>
		/// Create a new window.
		/// </summary>
		ConnNewWindow = 0,

		/// <summary>
		/// Terminate the existing window.
		/// </summary>
		ConnTerminate = 1,

		/// <summary>
		/// Prompt with the new situation.
		/// </summary>
		ConnPrompt = 2,
	}

	/// <summary>
	/// A list of application properties that can be calculated and assigned
	/// through commands or functions.
	/// </summary>
	public enum ApplicationPropertyCodes : ushort
	{
		/// <summary>
		/// (Boolean) status of app
		/// </summary>
		Active = 10,

		/// <summary>
		/// Background color used as default by new forms
		/// </summary>
		BackColor = 11,

		/// <summary>
		/// (Object) Forms collection
		/// </summary>
		Forms = 12,

		/// <summary>
		/// (Integer) Instance of application
		/// </summary>
		Instance = 13,

		/// <summary>
		/// (Integer) Identifier for the mainframe window
		/// </summary>
		HWnd = 14,

		/// <summary>
		/// (Integer) Processor identifier
		/// </summary>
		Id = 15,

		/// <summary>
		/// (AID) Last AID key pressed
		/// </summary>
		LastAidKey = 16,

		/// <summary>
		/// (Integer or String) License key of the application.
		/// </summary>
		LicenseKey = 17,

		/// <summary>
		/// (Integer) Number of host connection retries
		/// </summary>
		LinkRetry = 18,

		/// <summary>
		/// (Seconds,Integer) number of seconds to wait for a host response
		/// </summary>
		LinkTimeout = 19,

		/// <summary>
		/// (Integer) current language (set by ALT-0)
		/// </summary>
		LocaleId = 20,

		/// <summary>
		/// (String) formal name of the application
		/// </summary>
		Name = 21,

		/// <summary>
		/// Close event event handler (commands)
		/// </summary>
		OnClose = 22,

		/// <summary>
		/// Open event handler (commands)
		/// </summary>
		OnOpen = 23,

		/// <summary>
		/// Receive event handler (commands)
		/// </summary>
		OnReceive = 24,

		/// <summary>
		/// Refresh event handler (commands)
		/// </summary>
		OnRefresh = 25,

		/// <summary>
		/// Resize event handler (commands)
		/// </summary>
		OnResize = 26,

		/// <summary>
		/// Send event handler (commands)
		/// </summary>
		OnSend = 27,

		/// <summary>
		/// Shutdown event handler (commands)
		/// </summary>
		OnShutdown = 28,

		/// <summary>
		/// (Boolean) toggle the app between input and overtyping mode
		/// </summary>
		Overtype = 29,

		/// <summary>
		/// (String) Application start up path
		/// </summary>
		Path = 30,

		/// <summary>
		/// (String) LE Runtime path
		/// </summary>
		InstallPath = 47,

		/// <summary>
		/// (Boolean) remote session is in progress
		/// </summary>
		RemoteSession = 31,

		/// <summary>
		/// (String) path and name of settings file
		/// </summary>
		SettingsFile = 32,

		/// <summary>
		/// Shared security Id
		/// </summary>
		SharedSid = 33,

		/// <summary>
		/// (Boolean) Allow or disallow ShowForms method
		/// </summary>
		ShowForms = 34,

		/// <summary>
		/// (Integer) Read-only, current host connection status (see STATUS
		/// property constants)
		/// </summary>
		Status = 35,

		/// <summary>
		/// User security Id
		/// </summary>
		UserSid = 36,

		/// <summary>
		/// (String) LE Project version
		/// </summary>
		Version = 37,

		/// <summary>
		/// (object) Read-only custom syntax object
		/// </summary>
		View = 38,

		/// <summary>
		/// (Integer) Internal use only
		/// </summary>
		Err = 39,

		/// <summary>
		/// (Integer) Internal use only
		/// </summary>
		BuildDate = 40,

		/// <summary>
		/// (object) Current client object
		/// </summary>
		Client = 41,

		/// <summary>
		/// (string) Registered user
		/// </summary>
		RegisteredUser = 42,

		/// <summary>
		/// (string) Registered company
		/// </summary>
		RegisteredCompany = 43,

		/// <summary>
		/// (string) Registration number
		/// </summary>
		RegistrationNumber = 44,

		/// <summary>
		/// Repository directory
		/// </summary>
		Repository = 1001,

		/// <summary>
		/// (Integer) printer responses status
		/// </summary>
		PrinterStatus = 45,

		/// <summary>
		/// (object) Returns the current MasterForm object
		/// </summary>
		MasterForm = 46,

		/// <summary>
		/// (Boolean) Allow or disallow Disconnect on Application Context close
		/// </summary>
		OnUnexpectedDisconnect = 48,

		/// <summary>
		/// OpenAccess related application property.
		/// </summary>
		OpenAccess = 49,

		/// <summary>
		/// Activate event handler (commands).
		/// </summary>
		OnActivate = 50,

		OnDeactivate = 51,

		/// <summary>
		/// The form shown now (read by the global object lookup).
		/// </summary>
		ActiveForm = 52
	}

	/// <summary>
	/// Symbolic CPU constants returned by one or more functions.
	/// </summary>
	public enum CPUConstants : int
	{
		/// <summary>
		/// The first three members are 0, 1 and 2; there is no value 3 or 4, and the numbering
		/// restarts at 5 below.
		/// </summary>
		CPU286,
		CPU386,
		CPU486,
		CPUPentium = 5,			/* Intel Pentium */
		/// <summary>
		/// Members after Pentium continue from 5, so PentiumII is 6, Unknown is 7 and Itanium is
		/// 11.
		/// </summary>
		CPUPentiumII,			/* An Intel Pentium Pro or compatible */
		CPUUnknown,				/* Unknown processor */
		CPUPentiumIII,			/* Intel Pentium III */
		CPUPentium4,			/* Intel Pentium IV */
		CPUPentiumM,			/* Intel Centrino M */
		CPUItanium				/* Intel Itanium */
	}

	/// <summary>
	/// Handler methods invoked when an exception occurs during the calculation
	/// of a calculated or dynamic property fields.  This allows the caller to
	/// have an opportunity to perform the display operation.
	/// </summary>
	public delegate void CalculatePropertyErrorCallback(object instance, ixrinia.Objects.PropertyMetaInfo metaInfo, Exception exception);

	/// <summary>
	/// Handler method invoked with the value of a calculated or dynamic
	/// property.
	/// </summary>
	public delegate void CalculatedPropertyCallback(ixrinia.Objects.PropertyMetaInfo metaInfo, object value, bool append);

	/// <summary>
	/// Provide an opportunity to apply a coercion operation before a property
	/// value is set or return a coercion operation when a property value is
	/// get.
	/// </summary>
	/// <remarks>
	/// <para>Some applications may want to transform and normalize values
	/// returned from properties.
	/// As an example, multi-line fields may be given values that they do
	/// not represent.  The idealized translation in this case would be to
	/// translate the string to the same value as the field.</para>
	/// <para>This method is invoked prior to assignment for cases where the
	/// caller wants to control the value that is actually being assigned
	/// into the property field.  On reads, it is invoked after to control
	/// the value that is being returned from the property field.  In either
	/// case, the caller is responsible for returning the value that is to be
	/// used.</para>
	/// </remarks>
	public delegate object CoercePropertyValueCallback(object value);

	/// <summary>
	/// A list of connection properties that can be calculated and assigned
	/// through commands or functions.
	/// </summary>
	public enum ConnectionPropertyCodes
	{
		/// <summary>
		/// (String) path and filename data base file path and filename
		/// </summary>
		CONNECTSTRING = 10,

		/// <summary>
		/// (Integer) Native error code returned from the database driver
		/// </summary>
		RESPONSE,

		/// <summary>
		/// DB Server type
		/// </summary>
		SERVER = 12,

		/// <summary>
		/// Type of connection, legacy or database
		/// </summary>
		TYPE = 13,

		/// <summary>
		/// Provider for database server to use
		/// </summary>
		PROVIDER = 20,

		/// <summary>
		/// Transaction Isolation Level
		/// </summary>
		ISOLATIONLEVEL = 30,

		/// <summary>
		/// Data source is read or write
		/// </summary>
		MODE = 31,

		/// <summary>
		/// Transaction level
		/// </summary>
		/// <remarks>
		/// Support for nested transactions is removed in favor of
		/// maximum database developer productivity around single
		/// level transaction processing.
		/// </remarks>
		TRANSACTIONLEVEL = 32,

		/// <summary>
		/// (Integer) NLV, national language version, used by PC in index compares
		/// </summary>
		NLV = 40,

		/// <summary>
		/// (Object) Current active folder
		/// </summary>
		ACTIVEFOLDER = 50,

		/// <summary>
		/// Type of file transfer to use (once) for Mainframe connections
		/// </summary>
		/// <remarks>
		/// One of the following:
		/// TT_ASCII, ASCII to EBCDIC translation
		/// TT_BINARY, no conversions at all
		/// TT_EBCDIC, EBCDIC in both directions
		/// TT_EBCDIC_SEND, EBCDIC upload, but ASCII download
		/// TT_EBCDIC_RECEIVE, EBCDIC download, but ASCII upload
		/// TT_UNICODE_USE_CODEPAGE, UNICODE mode is set in the URI,
		/// meaning that the 'codepage' parameter can be used to
		/// specify the codepage to be used.
		/// </remarks>
		TRANSFERTYPE = 51,

		/// <summary>
		/// Mainframe CCSID (EBCDIC code page) to use (once) for Mainframe
		/// connections.
		/// </summary>
		/// <remarks>
		/// Code Identifier (ES) for the transfer of mainframe data to or from the
		/// mainframe computer.  This field only applies when the Transfer Format
		/// property is set to Binary.  For more information, see ECS Code
		/// Identifiers.
		/// </remarks>
		TRANSFERCCSID = 52,

		/// <summary>
		/// Kind of mainframe data that will be transferred (for the next
		/// mainframe transfer ONLY).
		/// </summary>
		/// <remarks>
		/// One of the following:
		/// TT_SEQUENTIAL, data set records are not truncated
		/// TT_OLD_STYLE_FIXED, data set rexords are truncated
		/// of trailing spaces.
		/// </remarks>
		TRANSFERMODE = 53,
		/// <summary>
		/// Structure of the mainframe data set to transfer.
		/// </summary>
		TRANSFERSTRUCT = 54,
		/// <summary>
		/// Connection name.
		/// </summary>
		NAME = 60
	}

	/// <summary>
	/// Creates a database connection object from a name, a server type and a connection string.
	/// </summary>
	public delegate DbConnectionObject CreateDbConnectionObjectDelegate(string name, ixrinia.Fields.DBServerType serverType, string connectionString);

	/// <summary>
	/// Creates the runtime environment used to evaluate script for the given screen.
	/// </summary>
	public delegate ixrinia.Runtime.IRuntimeEnvironment CreateRuntimeEnvironmentDelegate(Screen screen);

	/// <summary>
	/// Creates a transaction player.
	/// </summary>
	public delegate ITransactionPlayer CreateTransactionPlayerDelegate();

	/// <summary>
	/// Notification messages used with the NOTIFY_DATAGRID event.
	/// </summary>
	public enum DataGridNotify
	{
		/// <summary>
		/// (NOTIFY_CREATE) Applications are expected to create controls based on the
		/// last data structure still in effect.  These messages are issued after
		/// NOTIFY_REFRESH.  New to Version 10.1.
		/// </summary>
		NOTIFY_CREATE = 1,

		/// <summary>
		/// (NOTIFY_CHANGE) An event is occurring through an interraction with the user
		/// interface or through a programmatic change to the model.  New to Version
		/// 10.1.
		/// </summary>
		NOTIFY_CHANGE = 2,

		/// <summary>
		/// (NOTIFY_REMOVE ) Applications are expected to remove all controls from the
		/// UI. These messages are issued after NOTIFY_REFRESH.  New to Version 10.1.
		/// </summary>
		NOTIFY_REMOVE = 3,

		/// <summary>
		/// (NOTIFY_REPAINT) The DataGrid has been repainted and all internal changes
		/// such as changes to the row and column counts have been completed.
		/// </summary>
		NOTIFY_REPAINT = 4,

		/// <summary>
		/// (NOTIFY_LOADRECORD)Occurs before the DataGridInternal code loads an explicit record
		/// with an explicit load method, forwarding OnLoadRecord to the RecordView.
		/// </summary>
		NOTIFY_LOADRECORD
	}

	/// <summary>
	/// Determine behavior when the cursor passes through the beginning
	/// of a virtual folder.
	/// </summary>
	public enum DatabaseBOFAction
	{
		/// <summary>
		/// Allow the cursor to move to the first virtual record.
		/// </summary>
		DBOF_MOVEFIRST = 1,

		/// <summary>
		/// Keep the cursor positioned on top of the first virtual record.
		/// </summary>
		DBOF_STAYBOF
	}

	/// <summary>
	/// Determine behavior when the cursor passes through the end
	/// of a virtual folder.
	/// </summary>
	public enum DatabaseEOFAction
	{
		/// <summary>
		/// Set EOF to NB_DEF_ADDNEWEOFACTION
		/// </summary>
		DEOF_ADDNEW = 3,

		/// <summary>
		/// Allow the cursor to move to the last virtual record.
		/// </summary>
		DEOF_MOVELAST,

		/// <summary>
		/// Keep the cursor positioned on top of the last virtual record.
		/// </summary>
		DEOF_STAYEOF
	}

	/// <summary>
	/// A list of database connection properties that can be calculated and assigned
	/// through commands or functions.
	/// </summary>
	public enum DbConnectionPropertyCodes
	{
		/// <summary>
		/// (String) path and filename data base file path and filename
		/// </summary>
		CONNECTSTRING = 10,

		/// <summary>
		/// (Integer) Native error code returned from the database driver
		/// </summary>
		RESPONSE,

		/// <summary>
		/// DB Server type
		/// </summary>
		SERVER = 12,

		/// <summary>
		/// Type of connection, legacy or database
		/// </summary>
		TYPE = 13,

		/// <summary>
		/// Provider for database server to use
		/// </summary>
		PROVIDER = 20,

		/// <summary>
		/// Transaction Isolation Level
		/// </summary>
		ISOLATIONLEVEL = 30,

		/// <summary>
		/// Data source is read or write
		/// </summary>
		MODE = 31,

		/// <summary>
		/// Transaction level
		/// </summary>
		/// <remarks>
		/// Support for nested transactions is removed in favor of
		/// maximum database developer productivity around single
		/// level transaction processing.
		/// </remarks>
		TRANSACTIONLEVEL = 32
	}

	/// <summary>
	/// A list of rule constants that determine what happens with the closing of
	/// the emulator or graphical display.
	/// </summary>
	public enum DisconnectOption
	{
		/// <summary>
		/// Session data will be disconnected from display window.
		/// </summary>
		Display,

		/// <summary>
		/// Session data will be disconnected from printer window.
		/// </summary>
		Printer,

		/// <summary>
		/// Session data will be disconnected from both the display and
		/// printer windows.
		/// </summary>
		Both,

		/// <summary>
		/// The option a Disconnect without argument uses: the display.
		/// </summary>
		Default = Display,

		/// <summary>
		/// The names the runtime client (037) uses.
		/// </summary>
		DisconnectDisplayHost = Display,
		DisconnectPrinterHost = Printer,
		DisconnectBothSessions = Both,

		/// <summary>
		/// The web front end's (040) options: Login disconnects the remote and the local (file)
		/// sessions, File only the local one.
		/// </summary>
		Login = 3,
		File = 4
	}

	/// <summary>
	/// Whether the screen is configured as either a block-mode form or a
	/// graphical user interface
	/// </summary>
	public enum DisplayMode
	{
		/// <summary>
		/// Block-mode emulator form; value 0.
		/// </summary>
		Emulator,
		Graphical
	}

	/// <summary>
	/// Handler methods invoked when a target is found.  The return value
	/// allows the caller to continue or terminate the loop.
	/// </summary>
	/// <param name="field">Field.</param>
	/// <returns>Return <samp>true</samp> to continue the method, <samp>false</samp>
	/// to return</returns>
	public delegate bool EnumFieldDelegate(Field @field);

	/// <summary>
	/// A list of error object properties that can be calculated and assigned
	/// through commands or functions.
	/// </summary>
	public enum ErrorObjectPropertyCodes
	{
		/// <summary>
		/// (Integer) error number
		/// </summary>
		NUMBER = 10,

		/// <summary>
		/// (String) descriptive string of the error
		/// </summary>
		DESCRIPTION = 11,

		/// <summary>
		/// (String) source of the current error
		/// </summary>
		SOURCE = 12,

		/// <summary>
		/// (String) macro code to execute when the error occurs
		/// </summary>
		ACTION = 13,

		/// <summary>
		/// (Integer) Internal use only
		/// </summary>
		MACRO,

		/// <summary>
		/// (Integer) Internal use only
		/// </summary>
		LINE
	}

	/// <summary>
	/// Event class details the general type of event.
	/// </summary>
	[Flags]
	public enum EventClass
	{
		/// <summary>
		/// Canceled event, specifically EC_SYSTEM_INTERNAL_USE_ONLY.
		/// </summary>
		None = 0,

		/// <summary>
		/// Define events that occur during startup such as time slices
		/// or screen resizing events or where the screen is copied to
		/// an output device such as a printer.
		/// </summary>
		Startup = 0x0001,

		/// <summary>
		/// Define events where user input may be occuring and needs
		/// to be dispatched without delay or timeout.
		/// </summary>
		Input = 0x0002,

		/// <summary>
		/// Define events where the users is pointing on graphical displays 
		/// (point and shoot selection).
		/// MacroTransaction processing doesn't manage event.
		/// </summary>
		Mouse = 0x0004,

		/// <summary>
		/// Define events with relatively little extreme delays.  Timer
		/// events must be dispatched after delays equal to the programmed
		/// TimerInterval value.
		/// </summary>
		Timer = 0x0008,

		/// <summary>
		/// Define events which get generated throughout the system before,
		/// after live models often should be interactive.  These events
		/// reduce the need for polling and timeout code.
		/// </summary>
		Initial = 0x0010
	}

	/// <summary>
	/// This enumeration represents event context.
	/// </summary>
	[Flags]
	public enum EventContext
	{
		/// <summary>
		/// If root event is never posted of object context has
		/// changed.
		/// </summary>
		None = 0x0,

		/// <summary>
		/// If root event is never posted of object context has
		/// changed.  Only one context is allowed at a time, that is,
		/// contexts cannot recursively changed, such as for iterations.
		/// However, serialization between threads controlling simultaneous
		/// transactions has no effect.
		/// </summary>
		ChangeContext = 0x00010000,

		/// <summary>
		/// If root event is never posted of object context has
		/// changed.  Only one context is allowed at a time, that is,
		/// contexts cannot recursively changed, even for iterations.
		/// However, serialization between threads control simultaneous
		/// transactions has no effect.
		/// </summary>
		NewContext = 0x00020000,

		/// <summary>
		/// Event handler allows event to be dispatched despite
		/// event handler context being NULL.
		/// </summary>
		NoContextOk = 0x0040000,

		/// <summary>
		/// Event handler terminates dispatching of event with 
		/// an exception when event handler context is NULL.
		/// </summary>
		NoContextError = 0x00080000,

		/// <summary>
		/// The event runs in the context of the application object; leaving a context clears it.
		/// </summary>
		ApplicationObject11Context = 0x00100000
	}

	/// <summary>
	/// Fixed pixel size used to visualize a mainframe text screen.
	/// </summary>
	public static class FixedScreenLayoutConstants
	{
		/// <summary>
		/// (Integer) Width of internal mainframe screen.
		/// </summary>
		/// <remarks>
		/// Define a fixed format information screen, namely a 3270 SCREEN_FORMATIO
		/// (79x24) text screen is visualized by a 636x357 pixel rectangle.
		/// </remarks>
		public const int CxClientDefault = 636;

		/// <summary>
		/// (Integer) Height of internal mainframe screen.
		/// </summary>
		/// <remarks>
		/// Define a fixed format information screen, namely a 3270 SCREEN_FORMATIO
		/// (79x24) text screen is visualized by a 636x357 pixel rectangle.
		/// </remarks>
		public const int CyClientDefault = 357;
	}
}
