using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    /// <summary>
    /// Provides an AS400 HostDataStream
    /// Also handles Telnet Terminator, and Telnet IAC
    /// </summary>
    public abstract class HostDataStream: HostDataStreamBase
    {
        /// <summary>
        /// The true
        /// </summary>
        private const int TRUE = 1;
        /// <summary>
        /// The false
        /// </summary>
        private const int FALSE = 0;

        private BufferBlock<bool> SendTaskCompletionQueue { get; } = new BufferBlock<bool>();
        protected ushort[] m_errorLineData = new ushort[MAXCOLS];



        /// <summary>
        /// The screen's input buffer size.
        /// </summary>
        protected const int INBUFSIZE = 4096;
        /// <summary>
        /// The screen's output buffer size.
        /// </summary>
        protected const int OUTBUFSIZE = 4096;
        /// <summary>
        /// The display print buffer size.
        /// </summary>
        protected const int DSPTBUFFSIZE = 16384;




        #region Defines

        #region Key Defines
        /// <summary>
        /// The key code un defined
        /// </summary>
        public const int KC_UNDEFINED = 0;
        /// <summary>
        /// The key code text
        /// </summary>
        public const int KC_TEXT = 1;
        /// <summary>
        /// The key code up
        /// </summary>
        public const int KC_UP = 2;
        /// <summary>
        /// The key code down
        /// </summary>
        public const int KC_DOWN = 3;
        /// <summary>
        /// The key code left
        /// </summary>
        public const int KC_LEFT = 4;
        /// <summary>
        /// The key code right
        /// </summary>
        public const int KC_RIGHT = 5;
        /// <summary>
        /// The key code new line
        /// </summary>
        public const int KC_NEWLINE = 6;
        /// <summary>
        /// The key code home
        /// </summary>
        public const int KC_HOME = 7;
        /// <summary>
        /// The key code tab
        /// </summary>
        public const int KC_TAB = 8;
        /// <summary>
        /// The key code backtab
        /// </summary>
        public const int KC_BACKTAB = 9;
        /// <summary>
        /// The key code end
        /// </summary>
        public const int KC_END = 10;
        /// <summary>
        /// The key code insert
        /// </summary>
        public const int KC_INSERT = 11;
        /// <summary>
        /// The key code delete
        /// </summary>
        public const int KC_DELETE = 12;
        /// <summary>
        /// The key code backspace
        /// </summary>
        public const int KC_BACKSPACE = 13;
        /// <summary>
        /// The key code erase field
        /// </summary>
        public const int KC_ERASEEOF = 14;
        /// <summary>
        /// The key code erase input
        /// </summary>
        public const int KC_ERASEINP = 15;
        /// <summary>
        /// The key code dup
        /// </summary>
        public const int KC_DUP = 16;
        /// <summary>
        /// The key code field mark
        /// </summary>
        public const int KC_FIELDMARK = 17;
        /// <summary>
        /// The key code p f1
        /// </summary>
        public const int KC_PF1 = 18;
        /// <summary>
        /// The key code p f2
        /// </summary>
        public const int KC_PF2 = 19;
        /// <summary>
        /// The key code p f3
        /// </summary>
        public const int KC_PF3 = 20;
        /// <summary>
        /// The key code p f4
        /// </summary>
        public const int KC_PF4 = 21;
        /// <summary>
        /// The key code p f5
        /// </summary>
        public const int KC_PF5 = 22;
        /// <summary>
        /// The key code p f6
        /// </summary>
        public const int KC_PF6 = 23;
        /// <summary>
        /// The key code p f7
        /// </summary>
        public const int KC_PF7 = 24;
        /// <summary>
        /// The key code p f8
        /// </summary>
        public const int KC_PF8 = 25;
        /// <summary>
        /// The key code p f9
        /// </summary>
        public const int KC_PF9 = 26;
        /// <summary>
        /// The key code p f10
        /// </summary>
        public const int KC_PF10 = 27;
        /// <summary>
        /// The key code p f11
        /// </summary>
        public const int KC_PF11 = 28;
        /// <summary>
        /// The key code p f12
        /// </summary>
        public const int KC_PF12 = 29;
        /// <summary>
        /// The key code p f13
        /// </summary>
        public const int KC_PF13 = 30;
        /// <summary>
        /// The key code p f14
        /// </summary>
        public const int KC_PF14 = 31;
        /// <summary>
        /// The key code p f15
        /// </summary>
        public const int KC_PF15 = 32;
        /// <summary>
        /// The key code p f16
        /// </summary>
        public const int KC_PF16 = 33;
        /// <summary>
        /// The key code p f17
        /// </summary>
        public const int KC_PF17 = 34;
        /// <summary>
        /// The key code p f18
        /// </summary>
        public const int KC_PF18 = 35;
        /// <summary>
        /// The key code p f19
        /// </summary>
        public const int KC_PF19 = 36;
        /// <summary>
        /// The key code p f20
        /// </summary>
        public const int KC_PF20 = 37;
        /// <summary>
        /// The key code p f21
        /// </summary>
        public const int KC_PF21 = 38;
        /// <summary>
        /// The key code p f22
        /// </summary>
        public const int KC_PF22 = 39;
        /// <summary>
        /// The key code p f23
        /// </summary>
        public const int KC_PF23 = 40;
        /// <summary>
        /// The key code p f24
        /// </summary>
        public const int KC_PF24 = 41;
        /// <summary>
        /// The key code clear
        /// </summary>
        public const int KC_CLEAR = 42;
        /// <summary>
        /// The key code enter
        /// </summary>
        public const int KC_ENTER = 43;
        /// <summary>
        /// The key code p a1
        /// </summary>
        public const int KC_PA1 = 44;
        /// <summary>
        /// The key code p a2
        /// </summary>
        public const int KC_PA2 = 45;
        /// <summary>
        /// The key code p a3
        /// </summary>
        public const int KC_PA3 = 46;
        /// <summary>
        /// The key code sys req
        /// </summary>
        public const int KC_SYSREQ = 47;
        /// <summary>
        /// The key code reset
        /// </summary>
        public const int KC_RESET = 48;
        /// <summary>
        /// The key code attn
        /// </summary>
        public const int KC_ATTN = 49;
        /// <summary>
        /// The key code prt scrn
        /// </summary>
        public const int KC_PRTSCRN = 50;
        /// <summary>
        /// The key code help
        /// </summary>
        public const int KC_HELP = 51;
        /// <summary>
        /// The key code roll down
        /// </summary>
        public const int KC_ROLLDOWN = 52;
        /// <summary>
        /// The key code roll up
        /// </summary>
        public const int KC_ROLLUP = 53;
        /// <summary>
        ///  The key code field exit
        /// </summary>
        public const int KC_FIELDEXIT = 54;
        /// <summary>
        /// The key code field+
        /// </summary>
        public const int KC_FIELDPLUS = 55;
        /// <summary>
        /// The key code field-
        /// </summary>
        public const int KC_FIELDMINUS = 56;
        /// <summary>
        /// The key code test request
        /// </summary>
        public const int KC_TESTREQ = 57;
        /// <summary>
        /// The key code attribute
        /// </summary>
        public const int KC_ATTRIBUTE = 58;
        /// <summary>
        /// The key code auto enter
        /// </summary>
        public const int KC_AUTOENTER = 59;
        /// <summary>
        /// The key code recover backspace
        /// </summary>
        public const int KC_RECBACKSPACE = 60;
        #endregion

        #region Error Messages
        /// <summary>
        /// The help error message index
        /// </summary>
        public const int NO_HELP              = 0x00;
        /// <summary>
        /// The key is not defined error message index
        /// </summary>
        public const int KEY_UNDEF            = 0x02;
        /// <summary>
        /// The bad command error message index
        /// </summary>
        public const int BAD_COMMAND          = 0x03;
        /// <summary>
        /// The no data for key error message index
        /// </summary>
        public const int KB_NO_DATA           = 0x04;
        /// <summary>
        /// The key is protected error message index
        /// </summary>
        public const int PROTECTED            = 0x05;
        /// <summary>
        /// The bad system request error message index
        /// </summary>
        public const int BADSYSREQ            = 0x06;
        /// <summary>
        /// The mandatory enter 1 error message index
        /// </summary>
        public const int MANDATORY_ENTER_1    = 0x07;
        /// <summary>
        /// The alphabetic only error message index
        /// </summary>
        public const int ALPHABETIC_ONLY      = 0x08;
        /// <summary>
        /// The numeric char error message index
        /// </summary>
        public const int NUMERIC_CHAR         = 0x09;
        /// <summary>
        /// The numeric only error message index
        /// </summary>
        public const int NUMERIC_ONLY         = 0x10;
        /// <summary>
        /// The error message index for no data at sign position
        /// </summary>
        public const int BAD_SIGNPOS          = 0x11;
        /// <summary>
        /// The no insert error message index
        /// </summary>
        public const int NO_INSERT            = 0x12;
        /// <summary>
        /// The error message index for no data in the insert position
        /// </summary>
        public const int BAD_INSERT           = 0x13;
        /// <summary>
        /// The mandatory fill error message index
        /// </summary>
        public const int MANDATORY_FILL       = 0x14;
        /// <summary>
        /// The check digit error message index
        /// </summary>
        public const int CHECK_DIGIT          = 0x15;
        /// <summary>
        /// The invalid field- error message index
        /// </summary>
        public const int INVAL_F_MINUS        = 0x16;
        /// <summary>
        /// The field must fill error message index
        /// </summary>
        public const int FIELD_MUST_FILL      = 0x17;
        /// <summary>
        /// The bad exit error message index
        /// </summary>
        public const int BAD_EXIT             = 0x18;
        /// <summary>
        /// The no duplicate error message index
        /// </summary>
        public const int NO_DUPLICATE         = 0x19;
        /// <summary>
        /// The no enter error message index
        /// </summary>
        public const int NO_ENTER             = 0x20;
        /// <summary>
        /// The mandatory enter 2 error message index
        /// </summary>
        public const int MANDATORY_ENTER_2    = 0x21;
        /// <summary>
        /// The bad function key error message index
        /// </summary>
        public const int BAD_F_STATUS         = 0x22;
        /// <summary>
        /// The bad hex key error message index
        /// </summary>
        public const int BAD_HEX_KEY          = 0x23;
        /// <summary>
        /// The digits only error message index
        /// </summary>
        public const int DIGITS_ONLY          = 0x24;
        /// <summary>
        /// The only numbers error message index
        /// </summary>
        public const int ONLY_NUMBER          = 0x26;
        /// <summary>
        /// The undef key error message index
        /// </summary>
        public const int UNDEF_KEY            = 0x27;
        /// <summary>
        /// The bad diacritic error message index
        /// </summary>
        public const int BAD_DIACRITIC = 0x29;
        /// <summary>
        /// The press reset error message index
        /// </summary>
        public const int PRESS_RESET = 0x30;
        /// <summary>
        /// The SBCS system error message index
        /// </summary>
        public const int X_SYSTEM             = 0xF0;
        /// <summary>
        /// The clear error error message index
        /// </summary>
        public const int CLEAR_ERROR          = 0xF1;
        #endregion

        /// <summary>
        /// The EBC dic space
        /// </summary>
        public const int EBCSPACE             = 0x40;
        /// <summary>
        /// The dupchar
        /// </summary>
        public const int DUPCHAR              = 0x1C;
        /// <summary>
        /// The EBC dic zero
        /// </summary>
        public const int EBCZERO              = 0xF0;
        /// <summary>
        /// The EBC dic field-
        /// </summary>
        public const int EBCMINUS             = 0x60;
        /// <summary>
        /// The EBC dic field+
        /// </summary>
        public const int EBCPLUS              = 0x4E;
        /// <summary>
        /// The default CA for a 5250
        /// </summary>
        public const int DEFAULT_5250_CA = 0x20;

        /// <summary>
        /// The header size
        /// </summary>
        public const int HEADERSIZE = 10;

        /// <summary>
        /// the escape
        /// </summary>
        public const int Esc = 0x04;

        #region EscapeCodeSet
        /// for escape paired key code
        /// <summary>
        /// The no imbedded escape
        /// </summary>
        public const int NoImbeddedEsc = 0x00;
        /// <summary>
        /// The imbedded escape
        /// </summary>
        public const int ImbeddedEsc   = 0x01;
        #endregion

        #region Error Presence Codeset
        /// <summary>
        /// The no error
        /// </summary>
        public const int NoError       = 0x00;
        /// <summary>
        /// The error present
        /// </summary>
        public const int ErrorPresent  = 0x01;
        #endregion

        /// <summary>
        /// The invisible
        /// </summary>
        public const int INVISIBLE            = 0x80;

        /// <summary>
        /// The modified
        /// </summary>
        public const int MODIFIED             = 0x00;
        /// <summary>
        /// The allfields
        /// </summary>
        public const int ALLFIELDS            = 0x01;
        /// <summary>
        /// The convnulls
        /// </summary>
        public const int CONVNULLS            = 0x01;
        /// <summary>
        /// The noconvnulls
        /// </summary>
        public const int NOCONVNULLS          = 0x00;
        /// <summary>
        /// The strip
        /// </summary>
        public const int STRIP                = 0x01;
        /// <summary>
        /// The nostrip
        /// </summary>
        public const int NOSTRIP              = 0x00;

        #region ClientSDR Enums
        // 81 command codeset
        /// <summary>
        /// The data stream error code
        /// </summary>
        public const int DataStreamError = 0x80;
        /// <summary>
        /// The attn key code
        /// </summary>
        public const int AttnKey         = 0x40;
        /// <summary>
        /// The read mod request code
        /// </summary>
        public const int ReadModReq      = 0x10;
        /// <summary>
        /// The read modaltreq1 code
        /// </summary>
        public const int ReadModAltReq   = 0x08;
        /// <summary>
        /// The system request key code
        /// </summary>
        public const int SysReqKey       = 0x04;
        /// <summary>
        /// The test request key code
        /// </summary>
        public const int TestReqKey      = 0x02;
        /// <summary>
        /// The helpERROR code
        /// </summary>
        public const int HelpInError     = 0x01;
        /// <summary>
        /// The ERRORS off mask
        /// </summary>
        public const int ErrorsOffMask   = 0x38;

        // Print Report Definition SDRStatus Byte 1
        /// <summary>
        /// The start up confirmation
        /// </summary>
        public const int StartUpConfirmation = 0x80;
        /// <summary>
        /// The termination record
        /// </summary>
        public const int TerminationRecord   = 0x40;
        /// <summary>
        /// The start up record
        /// </summary>
        public const int StartUpRecord       = 0x20;
        /// <summary>
        /// The diagnostic included
        /// </summary>
        public const int DiagnosticIncluded  = 0x10;
        /// <summary>
        /// The LUD reset
        /// </summary>
        public const int LUDReset            = 0x08;

        /// <summary>
        /// The print record
        /// </summary>
        public const int PrintRecord         = 0x01;

        // Data Stream PReview Paremeters
        /// <summary>
        /// The data stream parameters
        /// </summary>
        public const int DataStreamParms     = 0x80;
        /// <summary>
        /// The data stream parameters mask
        /// </summary>
        public const int DataStreamParmsMask = 0x7F;
        #endregion
        #endregion


        /// <summary>
        /// The maximum rows in current emulation
        /// </summary>
        public const int MAXROWS = 27;
        /// <summary>
        /// The maximum columns in current emulation
        /// </summary>
        public const int MAXCOLS = 132;

        /// <summary>
        /// The dbcs char type map
        /// </summary>
        private short[] m_CharFlagsMap = null;

        #region Member Variables
        /// <summary>
        /// The screen
        /// </summary>
        protected HostDisplayData m_screen = null;          // display panel displayable datastream
        /// <summary>
        /// The position to write
        /// </summary>
        protected int             m_iWritepos = 0;          // where the next write to buffer should go
        /// <summary>
        /// The cursor position master for the current locate-related operation
        /// </summary>
        protected int             m_iMasterICaddr = 0;      // ic addr master
        /// <summary>
        /// The WTD command parameter cursor position address
        /// </summary>
        protected int             m_WTD_IC_addr = 0;        // Default start loc for ICs
        /// <summary>
        /// The WTD command parameter master cursor position address
        /// </summary>
        protected int             m_WTD_MC_addr = 0;        // and MCs
        /// <summary>
        /// The aid
        /// </summary>
        protected byte            m_ucAid = EBCMINUS;       // Current AID
        /// <summary>
        /// The in field
        /// </summary>
        protected bool            m_bActiveField = false;   // are we in a field
        /// <summary>
        /// The find home
        /// </summary>
        protected bool            m_bFindHome = true;       // are we looking for home on next read
        /// <summary>
        /// The insert cursor seen
        /// </summary>
        protected bool            m_bInsertCursorSeen = false; // Is the insert curor seen yet
        /// <summary>
        /// a position past one of the available sizes for which special handling exists
        /// </summary>
        protected uint            m_iLastStartFieldEndPos = 0xffff; // end pos for last start field
        /// <summary>
        /// The last read command executed
        /// </summary>
        private int               m_iLastReadCommand = 0;   // last read command executed

        /// <summary>
        /// The last read command control character byte1
        /// </summary>
        protected byte            m_cLastReadCCbyte1 = 0;   // First CC byte of last read command
        /// <summary>
        /// The last read command control character byte2
        /// </summary>
        protected byte            m_cLastReadCCbyte2 = 0;   // Second CC byte of last read command
        /// <summary>
        /// is the char waitting to be processed
        /// </summary>
        protected bool            m_bCharWaiting = false;   // is the char waitting to be processed
        /// <summary>
        /// The char waitting
        /// </summary>
        protected char            m_cChar = '\0';           // char waitting
        /// <summary>
        /// The func that is waiting
        /// </summary>
        protected int             m_iFuncIdx = 0;           // func waitting

        /// <summary>
        /// The field format table
        /// </summary>
        protected FieldFormatTable m_fft = null;            // field format table
        /// <summary>
        /// The fft header
        /// </summary>
        protected FTHead          m_FTHeader;               // header of field format table
        /// <summary>
        /// is the fft header set
        /// </summary>
        protected bool            m_bFftHeaderSet = false;  // is header set

        /// <summary>
        /// did the last pos command execute
        /// </summary>
        protected bool            m_bLastCommandSBA = false; // did the last pos command execute
        /// <summary>
        /// System Error Line Ident Var if we are servicing
        /// </summary>
        protected bool            m_bPreHelpErrorState = false;  // the system error line here if we are servicing
        /// <summary>
        /// System Request State: in or out of system request mode
        /// </summary>
        protected bool            m_bSysReqState = false;     // in or out of system request mode?
        /// <summary>
        /// were we busy when we entered system request mode
        /// </summary>
        protected bool            m_bSysReqSaveBusy = false;  // were we busy when we entered system request mode
        /// <summary>
        /// Awating entry forced by a field advance
        /// </summary>
        protected bool            m_bAwaitingFieldExit = false; // awaitng entry forced by a field adv
        /// <summary>
        /// do we have messages
        /// </summary>
        protected bool            m_bMsgWait = false;           // do we have messages
        /// <summary>
        /// indicator to to knight rider
        /// </summary>
        protected bool            m_bKeyFail = false;           // indicator to knight rider
        /// <summary>
        /// is system error?
        /// </summary>
        protected bool            m_bSysErr = false;            // system error??
        /// <summary>
        /// are we in screen insert mode
        /// </summary>
        protected bool            m_bInsert = false;            // screen insert mode
        /// <summary>
        /// status of OIA update flag
        /// </summary>
        protected bool            m_bOIAUpdated = false;        // Has the OIA been updated since last Host Data Stream read?

        /// <summary>
        /// last sba attr byte
        /// </summary>
        protected byte            m_cAttribute = DEFAULT_5250_CA; //

        /// <summary>
        /// is the host busy
        /// </summary>
        private bool m_bBusy = true;
        /// <summary>
        /// The cursor position
        /// </summary>
        private int m_iCursor = 0;
        #endregion

        #region Event declarations
        /// <summary>
        /// Occurs when a key alarm should be sounded.
        /// </summary>
        public event EventHandler<KeyAlarmEventArgs> KeyAlarm;
        #endregion


        #region Protected Methods
        /// <summary>
        /// a packed char type map entry
        /// </summary>
        /// <param name="c">the char</param>
        /// <param name="a">the atribute</param>
        /// <returns></returns>
        private short MAKEPSMAP(uint c, uint a)
        {
            // The result is truncated to 16 bits by the cast.
            return (short)(c | (2 << 20 | a) >> 16);
        }

        /// <summary>
        /// Gets the char flags map.
        /// </summary>
        /// <value>
        /// The char flags map.
        /// </value>
        private short[] CharFlagsMap
        {
            get
            {
                // The table is built lazily once and then reused. Its 32 entries are indexed by
                // display attribute minus 0x20, so only attributes 0x20 through 0x3F are valid.
                if (m_CharFlagsMap is null)
                {
                    m_CharFlagsMap = new short[] {
                        MAKEPSMAP(2, 0), MAKEPSMAP(2, 1 << 25),    MAKEPSMAP(7, 0), MAKEPSMAP(7, 1 << 25), MAKEPSMAP(2, 1 << 26),     MAKEPSMAP(2, 3 << 25), MAKEPSMAP(7, 1 << 26),                0,
                        MAKEPSMAP(4, 0), MAKEPSMAP(4, 1 << 25),    MAKEPSMAP(4, 1 << 27), MAKEPSMAP(4, 5 << 25), MAKEPSMAP(4, 1 << 26),     MAKEPSMAP(4, 3 << 25), MAKEPSMAP(4, 6 << 25),                0,
                        MAKEPSMAP(3, 0x1<<23), MAKEPSMAP(3,0x5<<23), MAKEPSMAP(6, 0x1<<23), MAKEPSMAP(6, 0x5<<23),   MAKEPSMAP(3, 1 << 26), MAKEPSMAP(3, 3 << 25), MAKEPSMAP(6, 1 << 26),                0,
                        MAKEPSMAP(5, 0), MAKEPSMAP(5, 1 << 25),    MAKEPSMAP(1, 0), MAKEPSMAP(1, 1 << 25), MAKEPSMAP(5, 1 << 26),     MAKEPSMAP(5, 3 << 25), MAKEPSMAP(1, 1 << 26),                0
                        };
                }

                return m_CharFlagsMap;
            }
        }
        #endregion




        #region Public Methods
        /// <summary>
        /// Creates a new HostDataStream-derived class which uses the given
        /// telnet client to send and recieve the datastream
        /// </summary>
        /// <param name="client"></param>
        /// <param name="loggerFactory"></param>
        protected HostDataStream(ITelnetClient client, ILoggerFactory loggerFactory) : base(client, loggerFactory)
        {
            m_screen = new HostDisplayData(client);
            m_fft = new FieldFormatTable();

            m_ucAid = EBCMINUS;
            m_bFindHome = true;
            m_iLastStartFieldEndPos = 0xffff;
            m_iLastReadCommand = 0;
            m_cAttribute = DEFAULT_5250_CA;

            m_bBusy = true;
            m_iCursor = 0;
            m_iWritepos = 0;
            m_iMasterICaddr = 0;
            m_WTD_IC_addr = 0;
            m_WTD_MC_addr = 0;
            m_bActiveField = false;
            m_bInsertCursorSeen = false;
            m_cLastReadCCbyte1 = 0;
            m_cLastReadCCbyte2 = 0;
            m_bCharWaiting = false;
            m_cChar = '\0';
            m_iFuncIdx = 0;
            m_bFftHeaderSet = false;
            m_bLastCommandSBA = false;
            m_bPreHelpErrorState = false;
            m_bSysReqState = false;
            m_bSysReqSaveBusy = false;
            m_bAwaitingFieldExit = false;
            m_bMsgWait = false;
            m_bKeyFail = false;
            m_bSysErr = false;
            m_bInsert = false;
            m_bOIAUpdated = false;

            // The saved error line starts as a full row of 0x20, so a restore before any save
            // writes that row rather than nulls.
            m_errorLineData = Enumerable.ToArray(Enumerable.Repeat<ushort>(0x0020, MAXCOLS));
        }

        /// <summary>
        /// Gets the field format table.
        /// </summary>
        public FieldFormatTable fieldFormatTable
        {
            get { return m_fft; }
        }

        /// <summary>
        /// Gets the field format table.
        /// </summary>
        public FieldFormatTable FieldFormatTable
        {
            get { return fieldFormatTable; }
        }

        /// <summary>
        /// Gets or sets the last read command.
        /// </summary>
        public int LastReadCommand
        {
            get { return getLastReadCommand(); }
            set { setLastReadCommand(value); }
        }

        /// <summary>
        /// Maps a display attribute to its char type map entry.
        /// </summary>
        /// <param name="attribute">The display attribute.</param>
        /// <returns></returns>
        protected short MapAttribute(char attribute)
        {
            lock (m_LockObject)
                return CharFlagsMap[attribute - 0x20];
        }

        /// <summary>
        /// Gets the position of the next attribute at or after the given offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <returns>The attribute position, or the screen size if none is found.</returns>
        protected int GetNextAttribute(int offset)
        {
            for (int i = offset; i < m_Client.ScreenSize; i++)
            {
                if (m_screen[i] >= 0x20 && m_screen[i] <= 0x3f)
                    return i;
            }

            return m_Client.ScreenSize;
        }

        /// <summary>
        /// is the fft header set?
        /// </summary>
        /// <returns></returns>
        protected bool isFftHeaderSet()
        {
            lock (m_LockObject)
                return m_bFftHeaderSet;
        }

        /// <summary>
        /// Gets the fft header.
        /// </summary>
        /// <returns></returns>
        protected FTHead getFTHeader()
        {
            lock (m_LockObject)
                return m_FTHeader;
        }

        /// <summary>
        /// Get the AS/400 status indicator byte.
        /// </summary>
        /// <returns>
        /// A <see cref="T:StatusIndicators" /> that contains the session status indicators.
        /// </returns>
        public StatusIndicators getStatusIndicators()
        {
            lock (m_LockObject)
            {
                var status = StatusIndicators.None;

                if (isMsgWaitting())
                    status |= StatusIndicators.MsgWaiting;
                // Busy is also reported while no read command has been recorded (the value 0,
                // which equals NoError).
                if (isBusy() || getLastReadCommand() == NoError)
                    status |= StatusIndicators.Busy;

                // A locked keyboard hides the busy state once the host has issued a read command.
                // Before any read, busy and locked are both shown.
                if (isSysErr() || isKeyFailed())
                {
                    status |= StatusIndicators.Locked;
                    if (getLastReadCommand() != NoError)
                        status &= ~StatusIndicators.Busy;
                }

                return status;
            }
        }

        /// <summary>
        /// Begins a scope to start processing before a host data stream send 
        /// completes. The scope is ended when the returned instance is disposed.
        /// </summary>
        /// <param name="callback">A callback to run with scope is disposed.</param>
        /// <returns>
        /// A scope object that will end send processing when disposed.
        /// </returns>
        public virtual IDisposable BeginSendScope(Action callback = null) => new Scope(EndSendScope, callback);
        /// <summary>
        /// Ends the current send scope.
        /// </summary>
        protected virtual void EndSendScope()
        {
            SendTaskCompletionQueue.Post(true);
        }

        /// <summary>
        /// Gets or sets the outstanding read task.
        /// </summary>
        private Task<bool> ReadTask { get; set; }

        /// <summary>
        /// Asynchronously waits for host data stream update.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// A task containing the updated host data stream or null if the session has been closed.
        /// </returns>
        /// <exception cref="System.OperationCanceledException"></exception>
        /// <exception cref="System.ObjectDisposedException"></exception>
        public async Task<HostDataStreamUpdate?> ReadUpdateAsync(CancellationToken cancellationToken)
        {
            Task<bool> outstandingRead;
            lock (m_LockObject)
            {
                // The pending read is kept across calls. If a call ends early because of a send
                // completion or a cancellation, the next call awaits the same read instead of
                // starting a second one on the client.
                if (ReadTask is null)
                    ReadTask = m_Client.ReadAsync(cancellationToken);

                outstandingRead = ReadTask;
            }

            // This completes when EndSendScope posts a value. A send scope can therefore wake the
            // reader even though no host data has arrived.
            var sendTask = SendTaskCompletionQueue.OutputAvailableAsync(cancellationToken);
            var completedTask = await Task.WhenAny(outstandingRead, sendTask)
                .ConfigureAwait(false);

            lock (m_LockObject)
            {
                // The read slot is cleared only when the read itself finished. A read that is
                // still pending stays stored for the next call.
                if (completedTask == ReadTask)
                    ReadTask = null;

                if (completedTask == sendTask)
                {
                    // This consumes exactly one posted completion. If the wait ended without an
                    // item to receive, it reports NOCHANGE.
                    if (sendTask.IsCompleted && SendTaskCompletionQueue.TryReceive(out bool unused))
                    {
                        var changed = WhatsUpdated.OIAUPDATED;
                        if (isPSUpdated())
                            changed = WhatsUpdated.BOTHUPDATED;

                        setOIAUpdated(false);
                        return new HostDataStreamUpdate(changed, getStatusIndicators());
                    }

                    return new HostDataStreamUpdate(WhatsUpdated.NOCHANGE, getStatusIndicators());
                }
            }

            // A read that completes with false means the session has closed. Callers receive null
            // instead of an update.
            if (!await completedTask.ConfigureAwait(false))
                return null;

            lock (m_LockObject)
            {
                var changed = WhatsUpdated.NOCHANGE;

                if (isPSUpdated() && isOIAUpdated())
                    changed = WhatsUpdated.BOTHUPDATED;
                else if (isPSUpdated())
                    changed = WhatsUpdated.PSUPDATED;
                else if (isOIAUpdated())
                    changed = WhatsUpdated.OIAUPDATED;

                // The OIA flag is reset on every reported update. The next call therefore reports
                // an OIA change only if something set it again.
                setOIAUpdated(false);
                return new HostDataStreamUpdate(changed, getStatusIndicators());
            }
        }

        /// <summary>
        /// Invoked when ITelnetClient.EndOfRecord() is invoked.
        /// Used to be the location of KeyFlush(), but I didn't like
        /// the fact that we couldn't do other stuff like, say, command
        /// processing, in such a class. So I created this interface
        /// routine on the shell and I call it instead -- that way
        /// underlying classes can stay completely clear of tel client
        /// stuff and still do their own separation of 'commands'
        /// </summary>
        protected override void OnTelnetClientEndOfRow()
        {
            KeyFlush();
        }

        /// <summary>
        /// Sends a special record.
        /// </summary>
        /// <param name="flags">The flags.</param>
        protected void sendSpecialRecord(byte flags)
        {
            sendSpecialRecord(flags, (byte[])null, 0);
        }
        /// <summary>
        /// Sends a special record.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="pData">The data.</param>
        protected void sendSpecialRecord(byte flags, byte[] pData)
        {
            sendSpecialRecord(flags, pData, pData.Length);
        }
        /// <summary>
        /// Sends a special record.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="pData">The data.</param>
        /// <param name="iDataLen">The data length.</param>
        protected abstract void sendSpecialRecord(byte flags, byte[] pData, int iDataLen);

        /// <summary>
        /// Sends the end record.
        /// </summary>
        /// <param name="SetErrorFlag">if set to <c>true</c> then an error occurred.</param>
        protected virtual void sendEndRecord(bool SetErrorFlag) { }
        /// <summary>
        /// Sends the aid addr.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="addr">The address.</param>
        protected virtual void sendAIDaddr(byte code, int addr) { }
        /// <summary>
        /// Sends the aid.
        /// </summary>
        /// <param name="code">The code.</param>
        protected virtual void sendaid(byte code) { }
        /// <summary>
        /// Needs the send fields.
        /// </summary>
        /// <returns></returns>
        protected virtual bool needSendFields() { return false; }
        /// <summary>
        /// Sends the field.
        /// </summary>
        /// <param name="f">The field.</param>
        /// <param name="convNulls">if set to <c>true</c> then convert nulls.</param>
        /// <param name="stripNulls">if set to <c>true</c> then strip nulls.</param>
        /// <param name="sendSBA">if set to <c>true</c> then send the sba.</param>
        protected virtual void sendfield(int f, bool convNulls, bool stripNulls, bool sendSBA) { }
        /// <summary>
        /// Sends the sba.
        /// </summary>
        /// <param name="addr">The address.</param>
        protected virtual void sendSBA(int addr) { }
        /// <summary>
        /// Sends the buff addr.
        /// </summary>
        /// <param name="addr">The address.</param>
        protected virtual void sendBuffAddr(int addr) { }
        /// <summary>
        /// Puts the buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="len">The length.</param>
        protected abstract void putBuffer(byte[] buffer, int len);
        /// <summary>
        /// Gets the type of the terminal.
        /// </summary>
        /// <returns></returns>
        public abstract string getTerminalType();
        /// <summary>
        /// LO byte.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected byte LOBYTE(ushort value)         // Get lo byte of a word     
        {
            return (byte)(value & 0xff);
        }
        /// <summary>
        /// Hi byte.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected byte HIBYTE(ushort value)         // Get hi byte of a Word                    
        {
            return (byte)(value >> 8);
        }

        /// <summary>
        /// Makes long.
        /// </summary>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <returns></returns>
        protected uint MAKELONG(uint low, uint high)    // make a word
        {
            return (low & 0xffff) | ((high & 0xffff) << 16);
        }

        /// <summary>
        /// Gets the error line position.
        /// </summary>
        /// <value>
        /// The error line position.
        /// </value>
        protected virtual int ErrorLinePosition
        {
            get
            {
                lock (m_LockObject)
                    return FftGetErrLinePos();
            }
        }

        /// <summary>
        /// Gets the error length of a error line.
        /// </summary>
        /// <value>
        /// The error length of line.
        /// </value>
        protected virtual int ErrorLineLength
        {
            get
            {
                lock (m_LockObject)
                    return m_Client.Columns;
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected void FftClear()
        {
            lock (m_LockObject)
            {
                m_fft.Clear();
                // After a clear, the error row defaults to the last screen row and all PF
                // send-data bits are off.
                m_FTHeader.ucErrorRow = (byte)m_Client.Rows;
                m_FTHeader.ucPFSendData24 = 0;
                m_FTHeader.ucPFSendData16 = 0;
                m_FTHeader.ucPFSendData8 = 0;
                m_bFftHeaderSet = false;
            }
        }
        /// <summary>
        /// Fs the fft set header.
        /// </summary>
        /// <param name="pFTHeader">The p ft header.</param>
        /// <param name="ucLen">Length of the uc.</param>
        protected void FftSetHeader(FTHead pFTHeader, char ucLen)
        {
            lock (m_LockObject)
            {
                m_FTHeader = pFTHeader;
                // An error row of 0, or one beyond the current row count, is clamped to the last
                // row. Later position arithmetic never goes negative or past the screen.
                if (m_FTHeader.ucErrorRow == 0 || m_FTHeader.ucErrorRow > m_Client.Rows)
                    m_FTHeader.ucErrorRow = (byte)m_Client.Rows;
                m_bFftHeaderSet = true;
            }
            // We will clear all MDT after the header is set.
            m_fft.ClearAllMDT();
        }

        /// <summary>
        /// Fs the fft get header.
        /// </summary>
        /// <param name="pFTHeader">The p ft header.</param>
        /// <param name="ucLen">Length of the uc.</param>
        protected void FftGetHeader(ref FTHead pFTHeader, char ucLen)
        {
            lock (m_LockObject)
                pFTHeader = m_FTHeader;
        }

        /// <summary>
        /// b pf the dont send data.
        /// </summary>
        /// <param name="iAid">The i aid.</param>
        /// <returns></returns>
        protected bool bPFDontSendData(int iAid)
        {
            lock (m_LockObject)
            {
                int iByte;
                // This maps an AID key onto a bit index into the three PF send-data bytes. KC_ATTN
                // (49) gives bit 0 and KC_RECBACKSPACE (60) gives 11. A value of 0xB3 gives 0xB3 -
                // 0xB1 + 12 = 14, which is bit 6 of ucPFSendData16.
                if (iAid >= KC_ATTN && iAid <= KC_RECBACKSPACE)
                    iByte = iAid - KC_ATTN;
                else if (iAid >= 0xB1 && iAid <= 0xBC)
                    iByte = iAid - 0xB1 + KC_INSERT + 1;
                else
                    return true; // don't send AID for undefined keys
                if (iByte < 8)
                    return (m_FTHeader.ucPFSendData8 & (1 << iByte)) > 0;
                if (iByte < 16)
                    return (m_FTHeader.ucPFSendData16 & (1 << (iByte - 8))) > 0;
                return (m_FTHeader.ucPFSendData24 & (1 << (iByte - 16))) > 0;
            }
        }

        /// <summary>
        /// Fs the ft get err line pos.
        /// </summary>
        /// <returns></returns>
        protected int FftGetErrLinePos()
        {
            int retc;
            lock (m_LockObject)
            {
                // The error line normally starts at the header's error row, which is 1-based. For
                // example, row 24 with 80 columns gives (24 - 1) * 80 = 1840.
                if (!m_Client.UseLine25)
                {
                    retc = (m_FTHeader.ucErrorRow - 1) * m_Client.Columns;
                }
                else
                {
                    // With the extra line in use, the error line is the row after the base screen.
                    // For 27 or 28 rows it starts at 27 * columns (27 * 132 = 3564). Any other row
                    // count starts at 24 * columns (24 * 80 = 1920).
                    switch (m_Client.Rows)
                    {
                        case 27:
                        case 28:
                            retc = 27 * m_Client.Columns;
                            break;
                        default:
                            retc = 24 * m_Client.Columns;
                            break;
                    }
                }
            }
            return retc;
        }

        /// <summary>
        /// Fs the ft get first sequence fld.
        /// </summary>
        /// <returns></returns>
        protected int FftGetFirstSequenceFld()
        {
            lock (m_LockObject)
            {
                // This returns -1 for an empty table, which ends the sequence loops in
                // sendmodified and goinp.
                if (m_fft.Count == 0)
                    return (-1);

                // ucFirstField is 1-based, and 0 means undefined. Both 0 and 1 start the sequence
                // at field index 0.
                return (m_FTHeader.ucFirstField != 0 ? (m_FTHeader.ucFirstField - 1) : 0);
            }
        }
        /// <summary>
        /// Fs the ft get next sequence fld.
        /// </summary>
        /// <param name="iFld">The i fld.</param>
        /// <returns></returns>
        protected int FftGetNextSequenceFld(int iFld)
        {
            lock (m_LockObject)
            {
                if (iFld < 0 || iFld >= m_fft.Count)
                    return (-1);
                // Without a header-defined first field, the order is plain index order. The last
                // field returns -1 instead of wrapping.
                if (m_FTHeader.ucFirstField == 0)               // if first field not defined
                    return (iFld >= (m_fft.Count - 1) ? -1 : (iFld + 1));
                else
                    return m_fft.NextFieldInSequence(iFld);
            }
        }

        /// <summary>
        /// s the add field.
        /// </summary>
        /// <param name="ffw">The FFW.</param>
        /// <param name="iFldStart">The i fld start.</param>
        /// <param name="iFldLen">Length of the i fld.</param>
        /// <param name="fieldAttr">The original field attribute</param>
        /// <param name="senseInfo">The sense error code information.</param>
        /// <returns></returns>
        public int addField(FieldFormatWordStruct ffw, uint iFldStart, uint iFldLen, byte fieldAttr, ref SenseErrorCode senseInfo)
        {
            lock (m_LockObject)
            {
                // A field whose shift edit is 0x0007 reserves its last position for the sign, so
                // it needs at least 2 positions. Every other field needs at least 1.
                if (iFldLen == 0 || iFldLen < (ffw.FieldShiftEdit == 0x0007 ? 2 : 1))
                {
                    senseInfo = SenseErrorCode.InvalidStartFieldLength;
                    return -1;
                }

                // The field must end within the screen. For example, on a 1920-position screen a
                // start of 1900 with length 30 reaches 1930 and is rejected with
                // FieldPastDisplayEnd.
                if ((iFldStart + iFldLen) > m_Client.ScreenSize)
                {
                    senseInfo = SenseErrorCode.FieldPastDisplayEnd;
                    return -1;
                }

                return m_fft.AddField(new FieldFormatWord(ffw), iFldStart, iFldLen, fieldAttr, out senseInfo);
            }
        }
        /// <summary>
        /// os the busy.
        /// </summary>
        /// <returns></returns>
        protected bool isBusy()         // Oia update handlers
        {
            lock (m_LockObject)
                return m_bBusy;
        }
        /// <summary>
        /// s the sys err.
        /// </summary>
        /// <returns></returns>
        protected bool isSysErr()
        {
            lock (m_LockObject)
                return m_bSysErr;
        }
        /// <summary>
        /// is the key failed.
        /// </summary>
        /// <returns></returns>
        protected bool isKeyFailed()
        {
            lock (m_LockObject)
                return m_bKeyFail;
        }

        /// <summary>
        /// Gets the last command that was read
        /// </summary>
        /// <returns></returns>
        protected int getLastReadCommand()          // Port tracker
        {
            lock (m_LockObject)
                return m_iLastReadCommand;
        }

        /// <summary>
        /// Sets the last read command.
        /// </summary>
        /// <param name="iLastReadCommand">The last read command.</param>
        protected void setLastReadCommand(int iLastReadCommand)
        {
            lock (m_LockObject)
            {
                if (iLastReadCommand != m_iLastReadCommand)
                {
                    m_iLastReadCommand = iLastReadCommand;

                    m_DatastreamLogger.Debug("Last read command set: {0}.", m_iLastReadCommand);
                }
            }
        }

        /// <summary>
        /// Has the oia been updated
        /// </summary>
        /// <returns></returns>
        protected virtual bool isOIAUpdated()           // has the oia been updated
        {
            lock (m_LockObject)
                return m_bOIAUpdated;
        }
        /// <summary>
        /// Sets the oia updated.
        /// </summary>
        /// <param name="bUpdated">if set to <c>true</c> then updated.</param>
        protected void setOIAUpdated(bool bUpdated)
        {
            lock (m_LockObject)
                m_bOIAUpdated = bUpdated;
        }

        /// <summary>
        /// Returns the display has updated status as regards the port status
        /// </summary>
        /// <returns></returns>
        protected bool isPSUpdated()                      // has the display been updated
        {
            lock (m_LockObject)
                return m_screen.IsPSUpdated;
        }

        /// <summary>
        /// Used by the port update handler to clear the OIA updated flag
        /// </summary>
        public void clearOIAUpdated()        // Port update cycle
        {
            setOIAUpdated(false);
        }

        /// <summary>
        /// Clears the ps updated.
        /// </summary>
        public void clearPSUpdated()
        {
            lock (m_LockObject)
                m_screen.ClearPSUpdated();
        }

        /// <summary>
        /// Gets the cursor.
        /// </summary>
        /// <returns></returns>
        public int getCursor()
        {
            lock (m_LockObject)
                return m_iCursor;
        }

        /// <summary>
        /// Sets the cursor.
        /// </summary>
        /// <param name="cursor">The cursor.</param>
        /// <returns></returns>
        /// <exception cref="HostException"></exception>
        public void setCursor(int cursor)
        {
            lock (m_LockObject)
            {
                if (cursor != getCursor())
                {
                    if (isBusy())
                        throw new HostException(4);
                    if (!newCursor(cursor))
                        throw new HostException(7);

                    m_DatastreamLogger.DebugCursor(cursor, m_Client.Rows, m_Client.Columns);
                }
            }
        }

        /// <summary>
        /// Returns current error line's position if the error displayed, else -1
        /// </summary>
        /// <returns></returns>
        public int getErrorLine()
        {
            lock (m_LockObject)
                return isFftHeaderSet() ? (getFTHeader().ucErrorRow - 1) : -1;
        }

        /// <summary>
        /// Gets the msg waitting
        /// </summary>
        /// <returns></returns>
        public bool isMsgWaitting()
        {
            lock (m_LockObject)
                return m_bMsgWait;
        }

        /// <summary>
        /// Return the master addr of the cursor
        /// </summary>
        /// <returns></returns>
        public int getMasterICaddr()
        {
            lock (m_LockObject)
                return m_iMasterICaddr;
        }

        #region private methods

        /// <summary>
        /// Called when a key is pressed on the keyboard.  This will determine if that
        /// char can be placed in the PS
        /// </summary>
        /// <param name="skey"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private int Key(char skey, int idx)             // key press    
        {
            lock (m_LockObject)
            {
                // Reset, attention, system request and help bypass the one-key queue and run at
                // once, even while busy.
                if (idx == KC_RESET || idx == KC_ATTN || idx == KC_SYSREQ || idx == KC_HELP)
                {
                    ProcessKey(idx);
                    return TRUE;
                }
                // Only one key can wait. A second key arriving before the first is processed
                // sounds the alarm and is dropped.
                if (m_bCharWaiting) // only advertise single-key waiting must have been keylock
                {
                    OnKeyAlarm(KeyAlarmType.Normal);
                }
                else
                {
                    m_cChar = skey;
                    m_iFuncIdx = idx;
                    m_bCharWaiting = true;
                }
                // The busy state is captured before the flush, because processing the key can
                // change it.
                int retc = isBusy() ? -5 : TRUE;

                KeyFlush();

                return retc;      // if busy then terminal busy else ok
            }
        }

        /// <summary>
        /// Keys the flush.
        /// </summary>
        private void KeyFlush()                                    // key queue handler routine
        {
            lock (m_LockObject)
            {
                // A waiting key is processed only when the terminal is not busy and the host has
                // issued a read command. Otherwise it stays queued until end of record triggers
                // another flush.
                if (m_bCharWaiting && !isBusy() && m_iLastReadCommand != 0)
                {
                    ProcessKey(m_iFuncIdx);
                    m_bCharWaiting = false;
                }
            }
        }

        /// <summary>
        /// Processes the key.
        /// </summary>
        /// <param name="iIdx">The i index.</param>
        public virtual void ProcessKey(int iIdx)
        {
            lock (m_LockObject)
            {
                switch (iIdx)
                {
                    case KC_UNDEFINED:
                        KeyFail();
                        break;
                    case KC_TEXT:
                        KeyText();
                        break;
                    case KC_ATTRIBUTE:          // not real valid but I am using it to replace a char with attribute
                        KeyAttribute();
                        break;
                    case KC_UP:
                    case KC_DOWN:
                    case KC_LEFT:
                    case KC_RIGHT:
                        KeyArrow(iIdx);
                        break;
                    case KC_HOME:
                        KeyHome();
                        break;
                    case KC_END:
                        KeyEnd();
                        break;
                    case KC_NEWLINE:
                        KeyNewline();
                        break;
                    case KC_TAB:
                        KeyTab();
                        break;
                    case KC_ERASEEOF:
                        FillField(0, ' ');
                        break;
                    case KC_SYSREQ:
                        KeySysReq();
                        break;
                    case KC_RESET:
                        KeyReset();
                        break;
                }
            }
        }           // key processing for one key

        /// <summary>
        /// Processes the failed key.
        /// </summary>
        private void KeyFail()              // process failed key press
        {
            lock (m_LockObject)
            {
                m_bOIAUpdated = true;
                m_bKeyFail = true;
            }

            // Don't lock while handling event (Cortana uses speech synthesizer which seems to process
            // UI messages during the event handling - causes deadlock due to COM initialization).
            OnKeyAlarm(KeyAlarmType.Normal);
        }

        /// <summary>
        /// Processes the text key command.
        /// </summary>
        private void KeyText()              // process typed key char
        {
            lock (m_LockObject)
            {
                ushort tc;
                int cpos = getCursor();
                int errpos = FftGetErrLinePos();

                // are we in sysreq mode and on the system request line
                if (m_bSysReqState && cpos >= (errpos + 1) && cpos <= (errpos + m_Client.Columns))
                {
                    tc = EBCDICTranscoders.UtoE(m_Client.HostCodePage, m_cChar);
                    m_screen[cpos] = LOBYTE(tc);
                    // A nonzero high byte from the transcoder takes a second screen cell.
                    if (HIBYTE(tc) != 0)
                        m_screen[cpos + 1] = HIBYTE(tc);

                    // move the cursor
                    newCursor(NextPos(cpos));

                    return;
                }

                bool utfEncoding = false;
                // The erase characters are mapped to their key codes, not transcoded.
                if (m_cChar == (char)DbcsChar.ERASE_INPUT) { tc = KC_ERASEINP; }
                else if (m_cChar == (char)DbcsChar.ERASE_EOF) { tc = KC_ERASEEOF; }
                else
                {
                    // Positions marked as holding Unicode data keep the UTF-16 value instead of
                    // converting it to EBCDIC.
                    if (m_screen.IsUnicodeData(cpos))
                    {
                        tc = m_cChar;
                        utfEncoding = true;
                    }
                    else
                        tc = EBCDICTranscoders.UtoE(m_Client.HostCodePage, m_cChar);
                }

                replace(m_cChar, tc, utfEncoding);      // done overwriting the pos with a system error
            }
        }

        /// <summary>
        /// Processes the attribute key command.
        /// </summary>
        private void KeyAttribute()         // replace a char in the Datastream with an attribute
        {
            lock (m_LockObject)
            {
                int errpos = FftGetErrLinePos();

                // are we in sysreq mode and on the system request line
                if (m_bSysReqState && getCursor() >= (errpos + 1) && getCursor() <= (errpos + m_Client.Columns))
                {
                    m_screen[getCursor()] = m_cChar;

                    newCursor(NextPos(getCursor()));

                    return;
                }

                replace(m_cChar, m_cChar, false); // done overwriting the pos with a system error
            }
        }

        /// <summary>
        /// Processes the arrow key command.
        /// </summary>
        /// <param name="iIdx">The i index.</param>
        private void KeyArrow(int iIdx)     // process arrow key success
        {
            lock (m_LockObject)
            {
                int newpos = 0;
                switch (iIdx)
                {
                    case KC_UP: // up key
                        // Vertical moves wrap around the screen. For example, with 80 columns and
                        // 1920 positions, up from position 5 goes to 1920 + 5 - 80 = 1845, and
                        // down from 1900 goes to 1900 + 80 - 1920 = 60.
                        newpos = (getCursor() < (m_Client.Columns)) ? (m_Client.ScreenSize + getCursor()) - (m_Client.Columns) : (getCursor() - m_Client.Columns);
                        break;
                    case KC_DOWN: // down
                        newpos = ((getCursor() + (m_Client.Columns)) >= m_Client.ScreenSize) ? (getCursor() + m_Client.Columns) - m_Client.ScreenSize : (getCursor() + m_Client.Columns);
                        break;
                    case KC_LEFT: // left
                        newpos = (getCursor() != 0) ? (getCursor() - 1) : m_Client.ScreenSize - 1;
                        break;
                    case KC_RIGHT: // right
                        newpos = (getCursor() >= m_Client.ScreenSize - 1) ? (0) : (getCursor() + 1);
                        break;
                }
                // A move that leaves the current field is refused if that field fails its
                // mandatory-fill check.
                if (!checkMoveCursor(newpos))     // newpos isn't checked anywhere else
                    KeyFail();

                m_bAwaitingFieldExit = false;
            }
        }

        /// <summary>
        /// Processes the new line key command.
        /// </summary>
        private void KeyNewline()                // Newline key- move to last pos on line, goinp
        {
            lock (m_LockObject)
            {
                // This moves to the last column of the current row. For example, cursor 85 with 80
                // columns gives 80 + 79 = 159.
                int newpos = (getCursor() - getCursor() % m_Client.Columns) + (m_Client.Columns - 1);
                if (!checkMoveCursor(newpos))     // newpos isn't checked anywhere else
                    KeyFail();
                goinp();
                m_bAwaitingFieldExit = false;
            }
        }

        /// <summary>
        /// Processes the home key command.
        /// </summary>
        private void KeyHome()                      // Goto Home key    
        {
            lock (m_LockObject)
            {
                int newpos = 0;
                if (!checkMoveCursor(newpos))     // newpos isn't checked anywhere else
                    KeyFail();
                goinp();
                m_bAwaitingFieldExit = false;
            }
        }

        /// <summary>
        /// Processes the end key command.
        /// </summary>
        private void KeyEnd()               // the nasty end key
        {
            lock (m_LockObject)
            {
                int curfld;
                if ((curfld = cursfield()) == (-1))
                    curfld = m_fft.NextField(getCursor());
                if (curfld != -1)
                {
                    int iStart = m_fft.FieldStart(curfld);
                    // The scan runs backward from the field's last position down to just after its
                    // start. Null and EBCDIC space both count as blank. If all of those positions
                    // are blank, the cursor does not move.
                    for (int iIdx = m_fft.FieldEnd(curfld) - 1; iIdx > iStart; iIdx = PrevPos(iIdx))
                    {
                        if (m_screen[iIdx] != 0 && m_screen[iIdx] != 0x40) // first non-blank!
                        {
                            // This places the cursor one past the last non-blank character.
                            newCursor(iIdx + 1); // one past the first non blank spot
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// the old tab key
        /// </summary>
        protected void KeyTab()                     // tab key move to tab
        {
            lock (m_LockObject)
            {
                if (!checkMoveCursor(m_fft.FieldEnd(cursfield())))    // newpos isn't checked anywhere else
                    KeyFail();
                goinp();
                m_bAwaitingFieldExit = false;
            }
        }

        /// <summary>
        /// tSysReqKeys this instance.
        /// </summary>
        private void KeySysReq()            // system request
        {
            lock (m_LockObject)
            {
                if (m_bSysReqState)
                    return; // if the error was not restored, do nothing

                m_bSysReqState = getCursor() + 1 != 0;
                m_bSysReqSaveBusy = isBusy();

                // The error line is saved before it is overwritten, so that reset can put it back
                // through RestoreErrorLine.
                m_screen.CopyTo(m_errorLineData, FftGetErrLinePos(), m_Client.Columns);

                // write system request prompt to system request line
                int saveWritePos = m_iWritepos;
                int errpos = FftGetErrLinePos();
                // The prompt line starts with attribute 0x30, is filled with nulls up to its
                // second-to-last column, and ends with attribute 0x20. The write position is
                // restored afterwards so host writes continue where they were.
                m_screen[errpos] = 0x30;
                m_iWritepos = errpos + 1;
                doRTA(0, errpos + m_Client.Columns - 2);
                m_screen[errpos + m_Client.Columns - 1] = 0x20;
                m_iWritepos = saveWritePos;

                SetCursor(errpos + 1);  // move to system request line

                SetIsBusy(false);
                m_bKeyFail = false;
                m_bSysErr = false;
                // Marking a read command as done lets KeyFlush process keys typed on the system
                // request line.
                m_iLastReadCommand = 0x52;
                if (m_Client.UseLine25)
                {
                    // The extra line grows a 24- or 27-row screen by one row. RestoreErrorLine
                    // shrinks 25 or 28 rows back.
                    if ((m_Client.Rows == 24) || (m_Client.Rows == 27))
                    {
                        m_Client.Rows++;
                        m_Client.ScreenSize = m_Client.Rows * m_Client.Columns;
                    }
                }
            }
        }

        /// <summary>
        /// if busy, press reset key
        /// </summary>
        private void KeyReset()
        {
            lock (m_LockObject)
            {
                // The saved error line is put back before the flags that led to saving it are
                // cleared below.
                if (m_bSysErr || m_bPreHelpErrorState || m_bSysReqState)
                    RestoreErrorLine();     // restore screen to the state it was in before system request.

                if (m_bSysReqState)
                {
                    SetCursor(m_bSysReqState ? 0 : -1); // move cursor to top left if we were in system request

                    // Leaving system request returns to the busy state saved when it was entered.
                    SetIsBusy(m_bSysReqSaveBusy);
                }
                else
                {
                    SetIsBusy(false);
                }

                m_bOIAUpdated = true;
                m_bKeyFail = false;
                m_bSysErr = false;
                m_bSysReqState = false;
                m_bInsert = false;  //back to overstrike mode
                m_bCharWaiting = false;
                m_bPreHelpErrorState = false;
                m_bSysReqSaveBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Sets the sign.
        /// </summary>
        /// <param name="iFld">The i fld.</param>
        /// <param name="ucSign">The UUC sign.</param>
        protected void SetSign(int iFld, ushort ucSign)
        {
            lock (m_LockObject)
            {
                // The sign occupies the field's last position.
                int iBuffEnd = m_fft.FieldEnd(iFld) - 1; // last char position in field
                m_screen[iBuffEnd] = ucSign;
            }
        }

        /// <summary>
        /// Fills the field.
        /// </summary>
        /// <param name="ucFill">The UUC fill.</param>
        /// <param name="ucXFill">The UUC x fill.</param>
        protected int FillField(ushort ucFill, char ucXFill)
        {
            lock (m_LockObject)
            {
                int fldnum = cursfield();
                if (fldnum != -1)
                {
                    FieldFormatWordStruct ffw = m_fft.FFW(fldnum);
                    // Bypass fields reject erase with a PROTECTED key error and change nothing.
                    if (ffw.Bypass != 0)
                    {
                        key_err(PROTECTED);
                        return (0);
                    }

                    m_fft.SetMDT(fldnum);

                    int iFldEnd = m_fft.FieldEnd(fldnum) - 1; // last char position in field
                    int iCursor = getCursor();
                    // This fills from the cursor through the field's last position. For example,
                    // cursor 104 in a field ending at 109 fills 6 positions. A cursor past the end
                    // fills nothing but still sets the MDT.
                    int iNumFill = iFldEnd - iCursor + 1;

                    if (iNumFill > 0 && iNumFill <= m_Client.ScreenSize - iCursor)
                    {
                        for (int i = 0; i < iNumFill; i++)
                            m_screen[iCursor + i] = ucFill;
                    }
                }

                return (1);
            }
        }

        // Since RightAdjFill is 0x07, can't use setfield rtn for right justified
        /// <summary>
        /// Fills the field right.
        /// </summary>
        /// <param name="iFld">The i fld.</param>
        /// <param name="ucFill">The UUC fill.</param>
        protected void FillFieldRight(int iFld, ushort ucFill)
        {
            lock (m_LockObject)
            {
                FieldFormatWordStruct ffw = m_fft.FFW(iFld);

                int iFldStart = m_fft.FieldStart(iFld);
                int iFldEnd = m_fft.FieldEnd(iFld) - 1; // last char position in field
                int fldlen = m_fft.FieldLength(iFld);
                // A signed field keeps its last position for the sign, so the digits end one
                // position earlier.
                if (ffw.FieldShiftEdit == 0x07)
                {
                    iFldEnd--;
                    fldlen--; //sign is last character in field
                }

                // Calculate number of digits - number of chars remaining
                int numdigits = fldlen - (iFldEnd - getCursor() + 1);

                // Shift "digits" to the right over projected sign It uses the sz value
                for (int i = 0; i < numdigits; i++)
                    m_screen[iFldEnd - i] = m_screen[getCursor() - i - 1];

                iFldEnd -= numdigits;   // now end = iFldEnd - num "digits" in field

                // Add the fill character.
                for (int i = iFldStart; i <= iFldEnd; i = NextPos(i))
                    m_screen[i] = ucFill;

                m_fft.SetMDT(iFld);

                m_bActiveField = false;  // exit from field after fill of field
            }
        }

        /// <summary>
        /// News the cursor.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <returns></returns>
        protected bool newCursor(int pos)      // check if it is within the screen. 
        {
            lock (m_LockObject)
            {
                // The position must be in 0..ScreenSize-1. Anything else leaves the cursor
                // unchanged and returns false.
                if (pos >= m_Client.ScreenSize || pos < 0)
                    return false;

                SetCursor(pos);

                return true;
            }
        }

        /// <summary>
        /// Cursfields the specified i position.
        /// </summary>
        /// <param name="iPos">The i position.</param>
        /// <returns></returns>
        protected int cursfield(int iPos = -1)
        {
            // An argument of -1 means "use the current cursor", so position -1 itself cannot be
            // queried.
            lock (m_LockObject)
                return iPos == -1 ? m_fft.Fld((uint)getCursor()) : m_fft.Fld((uint)iPos);
        }

        /// <summary>
        /// Do the RT a.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="iEnd">The i end.</param>
        /// <returns></returns>
        protected SenseErrorCode doRTA(ushort c, int iEnd)
        {
            lock (m_LockObject)
            {
                // The end address must lie on the screen, and the write position must not already
                // be past it.
                if (iEnd > (m_Client.ScreenSize - 1))
                    return SenseErrorCode.RepeatAddressOverflow;

                if (m_iWritepos > iEnd)
                    return SenseErrorCode.ParameterError;

                int len = iEnd - m_iWritepos + 1;

                // A repeat covering nearly the whole screen clears the field table but keeps the
                // error row.
                if (len >= (m_Client.ScreenSize - 1))
                {
                    byte ucErrorRow = m_FTHeader.ucErrorRow; // don't want to lose err line #
                    FftClear();
                    m_FTHeader.ucErrorRow = ucErrorRow;
                }

                // Each writec advances the write position through newpos. This writes len
                // characters from m_iWritepos through iEnd.
                for (int i = 0; i < len; i++)
                    writec(c);

                return SenseErrorCode.Proper;
            }       // Writes charater buffer
        }

        /// <summary>
        /// Nexts the position.
        /// </summary>
        /// <param name="iPos">The i position.</param>
        /// <returns></returns>
        protected int NextPos(int iPos)
        {
            lock (m_LockObject)
                return ((iPos + 1) == m_Client.ScreenSize) ? 0 : (iPos + 1);
        }

        /// <summary>
        /// Gets the previous position.
        /// </summary>
        /// <param name="iPos">The i position.</param>
        /// <returns></returns>
        protected int PrevPos(int iPos)
        {
            lock (m_LockObject)
                return ((iPos - 1) < 0) ? m_Client.ScreenSize - 1 : (iPos - 1);
        }

        /// <summary>
        /// Checks the move cursor.
        /// </summary>
        /// <param name="newpos">The newpos.</param>
        /// <returns></returns>
        private bool checkMoveCursor(int newpos)
        {
            lock (m_LockObject)
            {
                // Checks run only when the move leaves the current field. Moves within a field
                // always succeed.
                if (cursfield(newpos) != cursfield() &&
                    !doFieldChecks(cursfield(), ref newpos))
                {
                    return false; // don't move cursor
                }

                m_bAwaitingFieldExit = false;
                m_bActiveField = false;
                newCursor(newpos);
                return true;
            }
        }

        /// <summary>
        /// Handles input movement to its input location
        /// </summary>
        protected void goinp()
        {
            lock (m_LockObject)
            {
                int fldnum = m_fft.NextField(getCursor());
                m_bActiveField = false;
                if (fldnum != -1)
                {
                    int firstfield = fldnum;
                    FieldFormatWordStruct ffw;

                    do
                    {
                        ffw = m_fft.FFW(fldnum);
                        // This walks the field sequence from the next field, wrapping to the first
                        // input field. It stops at the first non-bypass field or when it returns
                        // to the starting field. If all fields are bypass, the cursor stays where
                        // it is.
                        if (ffw.Bypass == 0)    // accept the Nth bypass field
                        {
                            newCursor(m_fft.FieldStart(fldnum)); // here!
                            break;
                        }
                        else
                        {
                            if ((fldnum = FftGetNextSequenceFld(fldnum)) == (-1))
                                fldnum = m_fft.FirstInputField();
                        }
                    }
                    while (fldnum != firstfield && ffw.Bypass != 0);   // until we've done em all or find an input
                }
            }
        }           // sets cursor to first valid field position

        /// <summary>
        /// Restores the error line.
        /// </summary>
        protected void RestoreErrorLine() => RestoreErrorLine(true);
        /// <summary>
        /// Restores the error line.
        /// </summary>
        /// <param name="removeErrorLine">if set to <c>true</c> then remove error line.</param>
        protected void RestoreErrorLine(bool removeErrorLine) => RestoreErrorLine(m_errorLineData, removeErrorLine);
        /// <summary>
        /// Restores the error line.
        /// </summary>
        /// <param name="errorLineData">The error line data.</param>
        protected void RestoreErrorLine(ushort[] errorLineData) => RestoreErrorLine(errorLineData, true);
        /// <summary>
        /// Restores the error line.
        /// </summary>
        /// <param name="errorLineData">The error line data.</param>
        /// <param name="removeErrorLine">if set to <c>true</c> then remove error line.</param>
        protected void RestoreErrorLine(ushort[] errorLineData, bool removeErrorLine)
        {
            lock (m_LockObject)
            {
                // Put back saved error line at end of screen.
                m_screen.Copy(errorLineData, ErrorLinePosition, ErrorLineLength);
            }

            // This undoes the row added by KeySysReq: 25 becomes 24 and 28 becomes 27, and the
            // screen size is recomputed.
            if (removeErrorLine && ((m_Client.Rows == 25) || (m_Client.Rows == 28))) // if 5250 methodology is true removed height from protocol
            {
                m_Client.Rows--;
                m_Client.ScreenSize = m_Client.Rows * m_Client.Columns;
            }
        }           // Restores saved lines

        /// <summary>
        /// Clears the error line.
        /// </summary>
        protected void clearErrorLine()
        {
            lock (m_LockObject)
            {
                FftGetErrLinePos();
                m_screen.Clear(FftGetErrLinePos(), m_Client.Columns);
            }
        }

        /// <summary>
        /// Writes the specified BTE.
        /// </summary>
        /// <param name="c">The c.</param>
        protected void writec(ushort c)
        {
            writec(c, UsageFlags.None);
        }

        /// <summary>
        /// Writes the specified BTE against the source stream.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="usage">The usage.</param>
        protected void writec(ushort c, UsageFlags usage)
        {
            lock (m_LockObject)
            {
                // This runs only for the first character written after a set-buffer-address. It
                // scans back to the nearest erase marker or attribute.
                if (m_bLastCommandSBA)
                {
                    int iIdx;
                    bool bERASEEOF = false;
                    for (iIdx = m_iWritepos; iIdx >= 0; iIdx--)
                    {
                        if (
                            m_screen[iIdx] == KC_ERASEEOF) { bERASEEOF = true; break; } // erase eof found
                        else if (m_screen[iIdx] == KC_ERASEINP || (m_screen[iIdx] >= 0x20 && m_screen[iIdx] < 0x40)) { break; }
                    } // exit if erase input found or non space attribute found
                    if (bERASEEOF && (m_iWritepos > iIdx) && ((m_iWritepos - iIdx + 1) % 2) != 0) // odd number of bytes?  copy lo-> hi
                    {
                        m_screen[m_iWritepos - 1] = 0;
                    }
                    m_bLastCommandSBA = false;  // reset this var
                }

                m_screen.WriteCharacter(m_iWritepos, c, usage);

                newpos(m_iWritepos + 1);
            }
        }

        protected void writeExtendedAttribute(byte type, byte attr)
        {
            lock (m_LockObject)
                m_screen.WriteExtendedAttribute(m_iWritepos, type, attr);
        }

        /// <summary>
        /// Newposes the specified position.
        /// </summary>
        /// <param name="pos">The position.</param>
        public virtual void newpos(int pos)
        {

        }

        /// <summary>
        /// Does the field checks.
        /// </summary>
        /// <param name="fieldID">The field identifier.</param>
        /// <param name="newpos">The newpos.</param>
        /// <returns></returns>
        private bool doFieldChecks(int fieldID, ref int newpos)
        {
            lock (m_LockObject)
            {
                FieldFormatWordStruct ffw = m_fft.FFW(fieldID);
                // Mandatory fill applies only to fields whose right-adjust/fill value is 7. The
                // sign position is excluded from the check.
                if (ffw.RightAdjFill == 7)
                {
                    int iStart = m_fft.FieldStart(fieldID);
                    int iEnd = m_fft.FieldEnd(fieldID) - 1;
                    if (ffw.FieldShiftEdit == 7)
                        iEnd--;

                    return checkMandatoryFill(iStart, iEnd);
                }

                return true;
            }
        }
        /// <summary>
        /// req that the characters in the field are filled
        /// </summary>
        /// <param name="startpos"></param>
        /// <param name="endpos"></param>
        /// <returns></returns>
        protected bool checkMandatoryFill(int startpos, int endpos)
        {
            lock (m_LockObject)
            {
                int i;
                bool retc = true;
                bool seen = false;
                // An entirely empty field passes. A field that is partly filled fails at the first
                // null and raises MANDATORY_FILL.
                for (i = startpos; i <= endpos && !seen; i = NextPos(i))
                    if (m_screen[i] != 0)
                        seen = true;
                if (seen)
                {
                    for (i = startpos; i <= endpos & retc == true; i = NextPos(i))
                        if (m_screen[i] == 0)
                        {
                            retc = false;
                            key_err(MANDATORY_FILL);
                        }
                }

                return retc;
            }
        }
        /// <summary>
        /// Inserts the specified cursf.
        /// </summary>
        /// <param name="cursf">The cursf.</param>
        /// <returns></returns>
        private int insert(int cursf)
        {
            lock (m_LockObject)
            {
                if (m_bInsert)
                {
                    int iEnd = m_fft.FieldEnd(cursf) - 1;
                    FieldFormatWordStruct ffw = m_fft.FFW(cursf);
                    if (ffw.FieldShiftEdit == 7)
                        iEnd--;
                    // Insert needs the field's last usable position to be null or EBCDIC space.
                    // Otherwise the last character would be lost, so NO_INSERT is raised.
                    if (m_screen[iEnd] != 0 && m_screen[iEnd] != EBCSPACE)
                    {
                        key_err(NO_INSERT);
                        return 0;
                    }

                    int i = getCursor();

                    // Shift the insert postion right
                    for (int j = iEnd; j != i; j = PrevPos(j))
                        m_screen[j] = m_screen[PrevPos(j)];
                }

                return 1;
            }
        }

        /// <summary>
        /// Replaces the specified c.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="utf16">if set to <c>true</c> then the source character was received as utf16.</param>
        /// <returns></returns>
        private bool replace(char c, ushort tc, bool utf16)
        {
            lock (m_LockObject)
            {
                int curfld;
                int errcode = 0;
                if ((curfld = cursfield()) == -1)
                {
                    key_err(PROTECTED);
                    return false; // can't find field
                }

                // ascertainment of field ended
                FieldFormatWordStruct ffw = m_fft.FFW(curfld);
                if (ffw.Bypass != 0)
                {
                    key_err(PROTECTED);
                    return false;
                } // can't put char in byp field

                if (keyStrokeOK(ffw, c, ref errcode) == 0)
                    return false;
                if (insert(curfld) == 0)
                    return false;

                m_fft.SetMDT(curfld);
                m_bActiveField = true; // in a field now otherwise tab would send us back home on first try
                // A nonzero high byte takes two cells. UTF-16 data puts the character then a 0x20
                // filler; EBCDIC puts the high byte then the low byte. The cursor ends on the
                // second cell.
                if ((tc & 0xff00) != 0) // this is a DBCS character
                {
                    if (utf16)
                    {
                        m_screen[getCursor()] = tc;
                        SetCursor(getCursor() + 1);
                        m_screen[getCursor()] = 0x20;
                    }
                    else
                    {
                        m_screen[getCursor()] = (ushort)((tc & 0xFF00) >> 8);
                        SetCursor(getCursor() + 1);
                        m_screen[getCursor()] = (ushort)(tc & 0xff);
                    }
                }
                else
                {
                    m_screen[getCursor()] = tc;
                }

                short iFldEnd = (short)(m_fft.FieldEnd(curfld) - 1); // last pos of field
                // On signed fields, the position before the sign is treated as the end, so the
                // sign is never overwritten.
                if (ffw.FieldShiftEdit == 0x0007)
                    iFldEnd--; // don't overstrike sign

                if (getCursor() == iFldEnd)  // there is a sign so there is room for another crs advance
                {
                    // Fields that need an explicit exit hold the cursor at the end. The next
                    // keystroke then gets BAD_EXIT until an exit key is used.
                    if (ffw.FieldExitRequired != 0 || ffw.RightAdjFill == 0x0005 || ffw.RightAdjFill == 0x0006 || ffw.FieldShiftEdit == 0x0007)
                    {   // don't move crs
                        m_bAwaitingFieldExit = true;
                        ;
                    }
                    else if (ffw.AutoEnter == 0)
                    {
                        // Without auto-enter, the cursor moves past the field and on to the next
                        // input field. A refused move locks the keyboard.
                        if (checkMoveCursor(NextPos(getCursor())))
                            goinp();
                        else
                        {
                            m_bOIAUpdated = true;
                            m_bKeyFail = true;
                            return false;
                        } // can't adv crs
                    }
                }
                else
                    newCursor(NextPos(getCursor())); // still room so go to next pos.

                return true;
            }
        }

        /// <summary>
        /// Makes a key error
        /// </summary>
        /// <param name="code">The code.</param>
        protected void key_err(ushort code)
        {
            lock (m_LockObject)
            {
                byte[] b = new byte[2];

                m_bOIAUpdated = true;
                // Any key error puts the terminal into the busy state, so only reset-class keys
                // work afterwards.
                SetIsBusy(true);

                // Don't lock while handling event (Cortana uses speech synthesizer which seems to process
                // UI messages during the event handling - causes deadlock due to COM initialization).
                OnKeyAlarm(KeyAlarmType.Normal);

                // The code is sent high byte first. For example, BAD_EXIT 0x18 goes out as 0x00
                // 0x18.
                b[0] = (byte)((code >> 8) & 0xff);
                b[1] = (byte)(code & 0xff);
                putBuffer(b, 2);
                sendSpecialRecord((byte)PrintRecord);       // flags

                // Clearing the flag means the next exit attempt is accepted.
                if (code == BAD_EXIT) // if user attempts to exit and there is any error, user needs to hit exit again
                    m_bAwaitingFieldExit = false;
            }
        }

        /// <summary>
        /// checks the keystroke for minimal validity
        /// </summary>
        /// <param name="ffw"></param>
        /// <param name="c"></param>
        /// <param name="errCode"></param>
        /// <returns></returns>
        private int keyStrokeOK(FieldFormatWordStruct ffw, char c, ref int errCode)     // check if keystroke is ok
        {
            lock (m_LockObject)
            {
                if (m_bAwaitingFieldExit)
                {
                    errCode = BAD_EXIT;
                    key_err(BAD_EXIT);
                    return 0;
                }

                // Typing onto the sign position of a signed field is rejected.
                if (ffw.FieldShiftEdit == 0x0007 && ((m_fft.FieldEnd(cursfield()) - 1) == getCursor()))
                {
                    key_err(BAD_SIGNPOS);
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// updates PS
        /// </summary>
        protected void sendmodified(int all, int convNulls, int stripNulls, bool sendSBA)
        {
            sendmodified(all != 0, convNulls != 0, stripNulls != 0, sendSBA);
        }
        /// <summary>
        /// updates PS
        /// </summary>
        protected void sendmodified(bool all, bool convNulls, bool stripNulls, bool sendSBA)
        {
            lock (m_LockObject)
            {
                // The AID and cursor address always go first. Field data and the end record
                // follow.
                sendAIDaddr(m_ucAid, getCursor());

                if (needSendFields())
                {
                    int num = 0;
                    // Fields are sent only when the master MDT is set, and then in sequence order.
                    // "all" also includes unmodified fields.
                    if (m_fft.MasterMDT())
                    {
                        for (int f = FftGetFirstSequenceFld(); f != (-1); f = FftGetNextSequenceFld(f))
                        {
                            if (m_fft.FFW(f).ModifiedDataTag != 0 || all)
                            {
                                num++;
                                sendfield(f, convNulls, stripNulls, sendSBA);
                            }   //fend
                        }
                    }
                    // If no field was sent, a set-buffer-address with the cursor is sent instead
                    // when requested.
                    if (num == 0 & sendSBA)
                    {
                        this.sendSBA(m_iCursor);
                    }
                }

                sendEndRecord(false);
            }
        }

        /// <summary>
        /// transparents the data.
        /// </summary>
        /// <param name="f">The f.</param>
        /// <returns></returns>
        protected bool transparentData(int f)
        {
            lock (m_LockObject)
            {
                int iFcw = 0;
                while (true)
                {
                    FieldControlWordStruct fcw = m_fft.FCW(f, iFcw);
                    if (fcw.fcwType == 4) // transparent data
                    {
                        return true;
                    }

                    iFcw++;
                    // The list ends at the entry whose codeid matches the Null entry. That entry
                    // is itself checked before the loop stops.
                    if (fcw.codeid == FieldControlWordStruct.Null.codeid)
                    {
                        break;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// dbcses the FCW.
        /// </summary>
        /// <param name="fld">The fld.</param>
        /// <param name="pType">Type of the p.</param>
        /// <returns></returns>
        protected bool getDbcsFCW(int fld, ref uint pType)
        {
            lock (m_LockObject)
            {
                int iFcw = 0;
                while (true)
                {
                    FieldControlWordStruct fcw = m_fft.FCW(fld, iFcw);
                    if (fcw.fcwType == 2) // DBCS
                    {
                        // This reports the sequence value of the first DBCS control word. pType is
                        // left untouched when none exists.
                        pType = fcw.sequence;
                        return true;
                    }

                    iFcw++;
                    if (fcw.codeid == FieldControlWordStruct.Null.codeid)
                    {
                        break;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// sends data to host; convert NULLS from PS to spaces
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="len"></param>
        protected void putcnvnull(int pos, int len) => putcnvnull(pos, len, false);
        /// <summary>
        /// puts the converted scr.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="len">The length.</param>
        /// <param name="sendUtf16"></param>
        protected void putcnvnull(int pos, int len, bool sendUtf16)
        {
            lock (m_LockObject)
            {
                for (int i = pos; i < (pos + len); i++)
                {
                    // Nulls are replaced in the screen itself, not only in the sent copy: with
                    // 0x20 for UTF-16 or EBCDIC space 0x40 otherwise.
                    if (m_screen[i] == 0)
                        m_screen[i] = sendUtf16 ? (ushort)0x20 : (ushort)0x40;
                }
                sendscr(pos, len, sendUtf16, false, false);
            }
        }

        /// <summary>
        /// sends the scr.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="len">The length.</param>
        protected void sendscr(int pos, int len, bool sendUtf16, bool sendExtendedAttrs)
            => sendscr(pos, len, sendUtf16, sendExtendedAttrs, false);
        /// <summary>
        /// sends the scr.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="len">The length.</param>
        /// <param name="trimNulls">Trim trailing null characters from the screen buffer.</param>
        protected void sendscr(int pos, int len, bool sendUtf16, bool sendExtendedAttrs, bool trimNulls)
        {
            lock (m_LockObject)
            {
                var data = m_screen.ReadScreen(pos, len, sendUtf16, sendExtendedAttrs, trimNulls);
                // An empty or null read sends nothing.
                if (data != null && data.Length != 0)
                    putBuffer(data, data.Length);
            }
        }

        /// <summary>
        /// Note: Used to determine if something has been written or not - not safe for general use.
        /// </summary>
        /// <returns></returns>
        private bool isEmptyScreen()
        {
            lock (m_LockObject)
            {
                for (int i = 0; i < m_Client.ScreenSize; ++i)
                {
                    if (m_screen[i] != 0)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the current AS/400 screen as a uint array converted
        /// to whatever the local character set is currently
        /// 
        /// This routine gets called only if a change has been detected 
        /// by the routine that returns anything in the RequestThread.
        /// It is called from DSQServer. It will return a pointer to an 
        /// array of unsigned ints where each uint holds the char in the 
        /// lower word and fields attributes in the upper word.
        /// If a particular positon in the screen contains a field attribute 
        /// then that position will have a space in the data plane.
        /// </summary>
        /// <returns></returns>
        public uint[] getPS()
        {
            bool utf16 = false;
            lock (m_LockObject)
            {
                var MAXPOSS = (m_Client.Rows * m_Client.Columns);
                List<uint> psArray = new List<uint>(MAXPOSS);

                var ad_ptr = m_fft;
                ushort ascii_disp_attribute = m_cAttribute;
                var image = m_screen.ScreenImage;
                var usage = m_screen.Usage;

                BufferIterator<ushort> ad_val = new BufferIterator<ushort>(image);
                BufferIterator<byte> usage_val = new BufferIterator<byte>(usage);

                var erroffset = FftGetErrLinePos();
                bool ComingU = false;

                // Each entry holds the character in the low word and flags in the high word, as
                // MAKELONG(char, flags). For example, 'A' with flags 0x8010 becomes 0x80100041.
                while (psArray.Count < MAXPOSS)
                {
                    // Bit 0x2 in the usage byte marks a DBCS display attribute. Values 0x20..0x3F
                    // in the image are display attributes, and the last one seen applies to the
                    // following cells.
                    bool is_dbcs_disp_attr = (usage_val.Value & 0x2u) != 0;

                    if (!is_dbcs_disp_attr && (ad_val.Value >= 0x20 && ad_val.Value <= 0x3f))
                        ascii_disp_attribute = ad_val.Value;

                    var psVal = (uint)MapAttribute((char)ascii_disp_attribute);
                    if ((is_dbcs_disp_attr))
                        psVal |= 0x2000; // dbcs disp attribute
                    else if (ascii_disp_attribute == ad_val.Value)
                        psVal |= 0x0010; // Use 
                    int actual_pos = ad_val.Position;
                    // The field is looked up at the next position, because a field's attribute
                    // sits one cell before its data.
                    int curFldId = cursfield(actual_pos + 1);

                    var image_c = ad_val.Value;

                    // Usage bit 0x1 clear sets the MDT flag. When it is set, a null cell sets the
                    // null flag.
                    if ((usage_val.Value & 0x1) == 0)
                        psVal |= 0x8000; // MDT bit
                    else if (image_c == 0)
                        psVal |= 0x4000; // null bit

                    if (curFldId == -1 || (ascii_disp_attribute == ad_val.Value && (actual_pos) >= ad_ptr.FieldEnd(curFldId) - 1 && (ad_val + 1).Value > 0x3f))
                    {
                        // Positions outside fields are bypass, except on the system request line
                        // while that mode is active.
                        if (!m_bSysReqState || !(actual_pos >= erroffset && actual_pos < erroffset + m_Client.Columns - 1))
                            psVal |= 0x0040; // bypass bit
                    }
                    else
                    {
                        FieldFormatWordStruct ffw = ad_ptr.FFW(curFldId);
                        psVal |= (uint)(ffw.Bypass != 0 ? 0x0040 : 0);
                    }

                    if (!is_dbcs_disp_attr && ascii_disp_attribute == ad_val.Value)
                    {
                        image_c = EBCDICTranscoders.EtoU(m_Client.HostCodePage, ad_val.Value);
                        uint fcwType = 0x80;
                        if (curFldId != -1)
                            getDbcsFCW(curFldId, ref fcwType);

                        // A DBCS control word with sequence 0x20, or the extended attribute
                        // checked below, starts double-byte interpretation of the following cells.
                        ComingU = fcwType == 0x20;
                        if (actual_pos + 1 < MAXPOSS && m_screen.ExtendedAttributeType(actual_pos + 1) == 5 && m_screen.ExtendedAttributeValue(actual_pos + 1) == 0x81)
                        {
                            ComingU = true;
                            psVal |= 0x1080; // inverted and underscored
                        }
                    }
                    else if (is_dbcs_disp_attr)
                    {
                        short CurFldCP = m_Client.HostCodePage;
                        if (curFldId != -1)
                        {
                            CurFldCP = m_fft.CodePage(curFldId);
                        }
                        if (DBCS.IsFullWidthCharacter(CurFldCP, (char)image_c))
                        {
                            // A full-width character takes two cells. It adds its own entry plus a
                            // space entry for the second cell.
                            ad_val = ad_val + 1;
                            usage_val = usage_val + 1;
                            psArray.Add(MAKELONG(image_c, psVal));
                            image_c = 0x20;
                        }
                    }
                    else
                    {
                        switch (image_c)
                        {
                            case 0x00:
                                if (ComingU)
                                {
                                    if ((((ad_val + 1).Value >= 0x20) && ((ad_val + 1).Value < 0x3f)))
                                    {
                                        ComingU = false;
                                    }
                                }
                                image_c = 0x20;
                                break;
                            // Shift-out starts double-byte mode and shift-in ends it. Both are
                            // passed on as the marker values 0xFFFF and 0xFFFE.
                            case 0x0E:
                                image_c = 0xffff;
                                ComingU = true;
                                break;
                            case 0x0F:
                                image_c = 0xfffe;
                                ComingU = false;
                                break;
                            default:
                                if (ComingU)
                                {
                                    if (((ad_val.Value >= 0x20) && (ad_val.Value < 0x3f)) ||
                                        (((ad_val + 1).Value >= 0x20) && ((ad_val + 1).Value < 0x3f)))
                                    {
                                        image_c = ad_val.Value;
                                        image_c = (ushort)((image_c << 8) | (ad_val + 1).Value);
                                        EBCDICTranscoders.EtoU(m_Client.HostCodePage, image_c, ref utf16);
                                        if (utf16)
                                        {
                                            image_c = 0x0020;

                                            if (m_Client.HostCodePage == 933)
                                            {
                                                // According to https://msdn.microsoft.com/en-us/library/hh869483.aspx
                                                // doublebyte characters can't be wo doublebytes/only one doublebyte
                                                // and so if we're having an issue with this we should just say space

                                                if (ad_val.Value < 0x20 || ad_val.Value > 0x3f)
                                                    image_c = 0x0020;
                                            }
                                            ComingU = false;
                                            break;
                                        }
                                    }
                                }

                                // In double-byte mode, two cells are combined into one EBCDIC
                                // code, high byte first. They are output as the character followed
                                // by a space, keeping one entry per screen cell.
                                if (ComingU)
                                {
                                    image_c = ad_val.Value;

                                    ad_val++;
                                    usage_val++;

                                    image_c = (ushort)((image_c << 8) | ad_val.Value);
                                    image_c = EBCDICTranscoders.EtoU(m_Client.HostCodePage, image_c);
                                    psArray.Add(MAKELONG(image_c, psVal));
                                    image_c = 0x0020; // set in like previous
                                }
                                else
                                {
                                    image_c = EBCDICTranscoders.EtoU(m_Client.HostCodePage, ad_val.Value);
                                }
                                break;
                        }
                    }
                    psArray.Add(MAKELONG(image_c, psVal));
                    ad_val++;
                    usage_val++;
                } // psld++
                // The presentation-space updated flag is cleared only after the full image has
                // been built.
                clearPSUpdated(); // NEED THIS HERE

                var retc = psArray.ToArray();

                for (int i = 0; i < m_fft.Count; i++)
                {
                    // Right-to-left fields are shifted after the array is built, so the field
                    // positions still match screen positions.
                    if (m_fft.IsRightToLeft(i))
                    {
                        int fieldStart = m_fft.FieldStart(i);
                        int fieldLength = m_fft.FieldLength(i);

                        RightToLeftHelper.ShiftTextRight(retc, fieldStart, fieldLength);
                    }
                }

                return retc;
            }
        }

        /// <summary>
        /// Gets the screen.
        /// </summary>
        /// <returns></returns>
        public ushort[] getScreen()
        {
            return m_screen.ScreenImage;
        }

        /// <summary>
        /// sends a key to the virtual 5250 terminal
        /// </summary>
        /// <param name="skey"></param>
        /// <param name="nIdx"></param>
        public void sendKey(char skey, int nIdx)
        {
            lock (m_LockObject)
            {
                // While busy, only reset, attention, system request and help are accepted. Other
                // keys throw HostException(4).
                if (isBusy() &&
                  (nIdx != KC_RESET &&
                   nIdx != KC_ATTN &&
                   nIdx != KC_SYSREQ &&
                   nIdx != KC_HELP))       // if busy the only key that will work is RESET
                    throw new HostException(4);

                int retc = Key(skey, nIdx);

                // Key results map to exceptions: -4 gives 5, -5 (busy) gives 4, and any other
                // negative value gives 9.
                if (retc == -4)
                    throw new HostException(5);
                else if (retc == -5)                             // if busy then terminal busy else ok
                    throw new HostException(4);
                else if (retc < 0)
                    throw new HostException(9);
            }

        }       // Send a key to the virtual 5250 terminal

        /// <summary>
        /// Clears the screen.
        /// </summary>
        protected void ClearScreen()         // clears the PS and related values
        {
            lock (m_LockObject)
            {
                // A clear leaves the terminal busy, with the cursor and write position at 0 and no
                // fields. System request mode and the error-state flags are dropped.
                FftClear();     //  clear fields
                m_bOIAUpdated = true;     //  oia status
                SetIsBusy(true);          //  ss status
                m_bPreHelpErrorState = false;// test this! no help stufff shoyuld be done, just return 
                m_bSysReqState = false; // can't have sysreq and not have an sb
                m_bSysReqSaveBusy = false;
                m_bAwaitingFieldExit = false;
                m_bFindHome = true;       //  crsposrelated
                m_iWritepos = 0;
                SetCursor(0);
                m_iMasterICaddr = 0;
                m_screen.Reset();
            }
        }

        /// <summary>
        /// Clears the attributes.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        protected void ClearAttributes(uint start, uint end)
        {
            lock (m_LockObject)
            {
                for (uint i = start; i < end; ++i)
                {
                    // Values 0x01..0x1F become EBCDIC space. Nulls and values 0x20 and above are
                    // left unchanged.
                    if (m_screen[(int)i] < 0x20 && m_screen[(int)i] > 0) // if the pos is an attr and not a null
                        m_screen[(int)i] = 0x40;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        protected void SetIsBusy(bool value)
        {
            lock (m_LockObject)
            {
                if (value != m_bBusy)
                {
                    m_bBusy = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the cursor.
        /// </summary>
        /// <value>
        /// The cursor.
        /// </value>
        protected void SetCursor(int value)
        {
            lock (m_LockObject)
            {
                if (value != m_iCursor)
                {
                    m_iCursor = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises the <see cref="E:KeyAlarm"/> event.
        /// </summary>
        /// <param name="alarmType">Type of the alarm.</param>
        protected virtual void OnKeyAlarm(KeyAlarmType alarmType)
        {
            KeyAlarm?.Invoke(this, new KeyAlarmEventArgs(alarmType));
        }

        /// <summary>
        /// Defines a scope for monitor processing.
        /// </summary>
        private class Scope : IDisposable
        {
            /// <summary>
            /// Gets the callback to run when a scope is ended.
            /// </summary>
            /// <value>
            /// The callback to run on end.
            /// </value>
            private Action EndSendScope { get; }
            /// <summary>
            /// Gets the callback.
            /// </summary>
            /// <value>
            /// The callback.
            /// </value>
            private Action Callback { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Scope"/> class.
            /// </summary>
            /// <param name="endSendScope">The callback to run when an instance is disposed.</param>
            /// <param name="callback">The callback.</param>
            /// <exception cref="ArgumentNullException">endSendScope</exception>
            public Scope(Action endSendScope, Action callback)
            {
                EndSendScope = endSendScope ?? throw new ArgumentNullException(nameof(endSendScope));
                Callback = callback;
            }

            /// <summary>
            /// Performs the callback and current disposition processing.
            /// </summary>
            public void Dispose()
            {
                // The optional callback runs before the completion is posted. Its effects are in
                // place when ReadUpdateAsync wakes up.
                Callback?.Invoke();
                EndSendScope();
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Finalizes an instance of the <see cref="Scope"/> class.
            /// </summary>
            ~Scope()
            {
            }
        }

        /// <summary>
        /// Defines a lock for synchronization.
        /// </summary>
        protected class Lock : IDisposable
        {
            /// <summary>
            /// The AS400 HostDataStream.
            /// </summary>
            private readonly HostDataStream m_HostDataStream;

            /// <summary>
            /// Initializes a new instance of the <see cref="Lock"/> class.
            /// </summary>
            /// <param name="hostDataStream">The AS400 HostDataStream.</param>
            public Lock(HostDataStream hostDataStream)
            {
                m_HostDataStream = hostDataStream;
                // The monitor stays held until Dispose. It must be disposed on the thread that
                // created it, because Monitor.Exit requires the owning thread.
                Monitor.Enter(m_HostDataStream.m_LockObject);
            }

            /// <summary>
            /// Performs the release of the synchronization lock.
            /// </summary>
            public void Dispose()
            {
                Monitor.Exit(m_HostDataStream.m_LockObject);
                GC.SuppressFinalize(this);
            }
        }

    }
}
