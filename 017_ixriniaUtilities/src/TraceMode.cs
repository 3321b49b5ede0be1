using System;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Mode for tracing events
	/// </summary>
	[Flags]
	public enum TraceMode : UInt32
	{
		/// <summary>
		/// No tracing
		/// </summary>
		DBG_NONE = 0x00000000,
		/// <summary>
		/// Display all trace events
		/// </summary>
		DBG_ALL = UInt32.MaxValue,
		/// <summary>
		/// General debug trace
		/// </summary>
		DBG_TRACE = 0x00000002, // very general, for later stages of debugging
		/// <summary>
		/// Entered screen name trace
		/// </summary>
		DBG_SCRNAME = 0x00000010, // Events that trace all screen format names entered by a user
		/// <summary>
		/// Recognition trace
		/// </summary>
		DBG_RECOGNITION = 0x00000080, // Verify/Recognition routine info (extensive)
		/// <summary>
		/// Field table trace
		/// </summary>
		DBG_FIELDTABLE = 0x00000100, // NO_SCR_EXT screens  (extensive)
		/// <summary>
		/// Screen layout trace
		/// </summary>
		DBG_LAYOUT = 0x00000200, // Events that trace specific session screen display 
		/// <summary>
		/// Keyboard activity trace
		/// </summary>
		DBG_KEYBOARD = 0x00000400, // Low-level keyboard activity info (extensive)
		/// <summary>
		/// Communications API trace
		/// </summary>
		DBG_COMMSAPI = 0x00000800, // SAA API communication info (extensive)
		/// <summary>
		/// All data streams trace
		/// </summary>
		DBG_DATASTREAM = 0x00001000, // All data streams sent to and received from the host (extensive)
		/// <summary>
		/// Data stream parser trace
		/// </summary>
		DBG_PARSER = 0x00002000,
		/// <summary>
		/// Print data stream trace
		/// </summary>
		DBG_PRTDATASTREAM = 0x00004000, // All print data streams (extensive, only traced on print sessions when ACTIVATED)
		/// <summary>
		/// PSU requests trace
		/// </summary>
		DBG_PSUSAGE = 0x00008000,
		/// <summary>
		/// Transformation Player trace
		/// </summary>
		DBG_TRANSPLAYER = 0x00010000,
		/// <summary>
		/// Open/Close Data Access Rules trace
		/// </summary>
		DBG_OPENACCESS = 0x00020000,
		/// <summary>
		/// License usage trace
		/// </summary>
		DBG_LICENSING = 0x00040000,
		/// <summary>
		/// Database access trace
		/// </summary>
		DBG_DATABASE = 0x00080000, // Standard Database I/O
		/// <summary>
		/// Very early stage of trace
		/// </summary>
		DBG_RUNTIME = 0x00100000, //  very early
		/// <summary>
		/// Telnet trace
		/// </summary>
		DBG_TELNET = 0x00200000,
		/// <summary>
		/// Rules error trace
		/// </summary>
		DBG_RULES = 0x00400000, // 4194304 Rules errors
		/// <summary>
		/// Message queuing trace
		/// </summary>
		DBG_EVENTQUEUE = 0x00800000, // QSendMessage and QReceiveMessage
		/// <summary>
		/// EHLLAPI key request trace
		/// </summary>
		DBG_KEYQUEUE = 0x01000000, // EHLLAPI keyboard strokes
		/// <summary>
		/// Keystroke injection trace
		/// </summary>
		DBG_KEYISSUER = 0x02000000, // Key stroke injection
		/// <summary>
		/// I3 Compatibility functions and syntax issue error trace
		/// </summary>
		DBG_COMPATIBILITY = 0x04000000, // I3 Compatibility functions & syntax issue error
		/// <summary>
		/// Macro execution trace
		/// </summary>
		DBG_MACRO = 0x08000000,
		/// <summary>
		/// Performance trace
		/// </summary>
		DBG_PERFORMANCE = 0x10000000,
		DBG_SESSION = 0x00000004,

		// Names the parts use for the modes above
		Verbose = DBG_TRACE,
		Screen = DBG_SCRNAME,
		Session = DBG_SESSION,
		LAYOUT = DBG_LAYOUT,
		Display = DBG_LAYOUT,
		Refresh = DBG_LAYOUT,
		Keyboard = DBG_KEYBOARD,
		CommsAPI = DBG_COMMSAPI,
		Comms = DBG_COMMSAPI,
		HostCoreJobPool = DBG_COMMSAPI,
		DataStream = DBG_DATASTREAM,
		HostData = DBG_DATASTREAM,
		RUNTIME = DBG_RUNTIME,
		Telnet = DBG_TELNET,
		KeyQueue = DBG_KEYQUEUE,
		KeyQueueDetails = DBG_KEYQUEUE,
		Key = DBG_KEYISSUER,
	}
}
