/*
 * Runs a client for a remote program-call service over one TCP connection. Connect resolves and
 * opens the socket, sends a sign-on request (StartServer), and then negotiates code page and
 * language (ExchangeAttribute). After that, CallRemoteProcedure and CallRemoteCommand each send
 * one framed request and read one length-prefixed reply. Requests and replies are packed,
 * fixed-layout structs marked big-endian and serialized through MarshalHelper. Parameter values
 * travel in RPCParameter objects: ConvertParameterToAS400Formats and writeValue encode them before
 * sending, and readValue with ConvertAS400FormatsToParmType decodes output parameters back into
 * their bound values. The host code page learned during the exchange is shared state for later
 * encoding and message decoding, so calls must follow a completed Connect.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Linq;
using System.Dynamic;
using System.Threading;

using ixrinia.Utilities;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Resources;

using Value = ixrinia.Objects.Value;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace ixrinia.ApplicationContext
{
	using LONG = Int32;
	using SHORT = Int16;
	using TYPEID = UInt32;
	using ULONG = UInt32;
	using USHORT = UInt16;

	/// <summary>
	/// Holds one connection's socket and stream, the configured and negotiated code page and
	/// language values, and a registry of procedure descriptors. Each procedure or command call
	/// writes its request and then reads its reply on the shared stream. Calls on one instance must
	/// therefore not overlap.
	/// </summary>
	public class NLRPC : IDisposable
	{
#region "DECLARATION OF CONST VALUE"
		public const int RPC_TYPE           =1;
		public const int RPC_SERVER         =2;
		public const int RPC_NLV            =3;

		/// <summary>
		/// Server kind codes in the 20–29 range. EndJob reuses RPCSERVER_OS400's value 20 as the
		/// byte length of its request.
		/// </summary>
		public const int RPCSERVER_OS400    =20;
		public const int RPCSERVER_ONC      =21;
		public const int RPCSERVER_DCE      =22;
		public const int RPCSERVER_UNKNOWN  =29;

		/* RPC Client API Error Codes.						*/
		public const int RPCERR_OK                            =0;
		/// <summary>
		/// Negative client error codes run from -1 to -35, with the supplemental start-server code
		/// -36 below them. The handlers in this class map server return codes through
		/// RpcClientErrCodes rather than through these constants.
		/// </summary>
		public const int RPCERR_ERROR                         =-1;
		public const int RPCERR_OUTOFMEMORY                   =-2;
		public const int RPCERR_INVALIDPARAM                  =-3;
		public const int RPCERR_WINSOCKDLLNOTFOUND            =-4;
		public const int RPCERR_TCPENTRYPOINTNOTFOUND        =-5;
		public const int RPCERR_SSLDLLNOTFOUND               =-6;
		public const int RPCERR_SSLENTRYPOINTNOTFOUND        =-7;
		public const int RPCERR_INVALIDADDRESS               =-8;
		public const int RPCERR_UNABLETOCREATESOCKET         =-9;
		public const int RPCERR_UNABLETOCONNECT               =-10;
		public const int RPCERR_UNABLETOSENDREQUEST            =-11;
		public const int RPCERR_UNABLETORECIEVEREPLY        =-12;
		public const int RPCERR_UNKNOWNUSERID                  =-13;
		public const int RPCERR_REVOKEDUSERID                  =-14;
		public const int RPCERR_INCORRECTPASSWORD             =-15;
		public const int RPCERR_REVOKEDPROFILE                  =-16;
		public const int RPCERR_EXPIREDPASSWORD                 =-17;
		public const int RPCERR_UNABLETOCONVERTDATA             =-18;
		public const int RPCERR_LIMITIEDUSER                    =-19;
		public const int RPCERR_INVALIDEXCHANGEATTRIBUTEREQUEST =-20;
		public const int RPCERR_INVALIDDATASTREAMLEVEL        =-21;
		public const int RPCERR_INVALIDVERSION                =-22;
		public const int RPCERR_INVALIDCCSID                  =-23;
		public const int RPCERR_INVALIDNLV                    =-24;
		public const int RPCERR_NLVNOTINSTALLED               =-25;
		public const int RPCERR_UNABLETORESOLVEPROGRAM        =-26;
		public const int RPCERR_PROGRAMFAIL                   =-27;
		public const int RPCERR_COMMANDFAIL                   =-28;
		public const int RPCERR_INVALIDRESPONSE               =-29;
		public const int RPCERR_UNABELTOEXIT                  =-30;
		public const int RPCERR_INVALIDREQUEST                =-31;
		public const int RPCERR_EXCEEDMAXNUMBERPAM              =-32;
		public const int RPCERR_NOSSLSUPPORT                    =-33;
		public const int RPCERR_FAILTOVERIFYCERTIFICATETRUST    =-34;
		public const int RPCERR_USERTERMINATED				    =-35;

		/* Supplemental Server Level Error Codes.	*/
		public const int RPCERR_INVALIDSTARTSVRREQUEST			=-36;
		/// <summary>
		/// Starting size of the reply buffer in CallRemoteCommand. A reply whose length prefix is
		/// larger grows the buffer to fit instead of being cut off.
		/// </summary>
		public const int MAX_BUFFERLEN = 16384;

		/// <summary>
		/// Fixes the 10-byte user ID, password, program and library fields. PASSWORDEXTSIZE is the
		/// 128-byte pass-phrase field. A password longer than PASSWORDSIZE characters switches
		/// StartServer to the pass-phrase form.
		/// </summary>
		public const int USERNAMESIZE = 10;
		public const int PASSWORDSIZE = 10;
		public const int PASSWORDEXTSIZE = 128;
#endregion

		/// <summary>
		/// Read once, in the constructor, where it decides whether the dump writers are created. It
		/// must be true before an instance is built, because the send and receive paths write to
		/// those writers whenever the flag is set.
		/// </summary>
		public static bool DUMP_INOUT;

		private const int DEFAULT_TIMEOUT = 10000;
		/// <summary>
		/// Set by CreateTcpSession on the first address that connects. Every request method writes
		/// to and reads from m_ClientStream, so Connect must have succeeded before any of them
		/// runs.
		/// </summary>
		private TcpClient m_Client;
		private Stream m_ClientStream;
		/// <summary>
		/// Each dump record is an Int32 byte count followed by that many bytes. The out-file
		/// receives sent requests and the in-file receives replies as read.
		/// </summary>
		private BinaryWriter m_dumpinfile;
		private BinaryWriter m_dumpoutfile;

		/// <summary>
		/// Starts at 37 and is replaced by connection.HostCodePage in Connect. It encodes the
		/// sign-on user name and password, the exchange request, and string fields inside records.
		/// </summary>
		private int m_iCCSID; 
		/// <summary>
		/// m_iNLV is the client language value sent in the attribute exchange. m_iHostNLV is parsed
		/// from the server's reply to that exchange.
		/// </summary>
		private int m_iNLV;
		private int m_iHostNLV;
		/// <summary>
		/// Stays 0 until ExchangeAttribute stores the corrected server code page. From then on it
		/// converts program and library names, command text, plain string parameters and reply
		/// messages.
		/// </summary>
		private SHORT m_sHostPage;

		/// <summary>
		/// Registry filled by CreateProc and searched by GetProc. Entries stay until DeleteProc
		/// removes them.
		/// </summary>
		private List<RemoteProc> m_pProcedures;

		/* Work structures										*/
		/*   Request Work Structure								*/

#region "RPC_CLIENT_HEADERS"

		/*   Reply Work Structure								*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=24)]
		public struct RPC_REPLY
		{
			/// <summary>
			/// With Pack=1 these fields add up to exactly 24 bytes, and the message list or output
			/// parameters start right after them in the reply buffer. Length is the whole reply's
			/// byte count, including its own four bytes, which is why the readers fetch Length
			/// minus 4 more bytes after the prefix.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32		Length;
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public UInt16		HeadID;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerID;	
			[Endian(Endianness.BigEndian)]
			public Int32		Instance;	
			[Endian(Endianness.BigEndian)]
			public Int32		CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public UInt16		TemplateLenghth; 
			/* RPC Reply Header.					*/
			[Endian(Endianness.BigEndian)]
			public UInt16		ReplyID;	
			[Endian(Endianness.BigEndian)]
			public UInt16		ReturnCode;
			[Endian(Endianness.BigEndian)]
			public UInt16		ReturnCount;
		};

		/*  Start Remote Server Reply Work Structure			*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=24)]
		public struct START_SERVER_REPLY 
		{
			/// <summary>
			/// 24-byte sign-on reply that StartServer reads in a single Read. PrimaryReturnCode and
			/// SecondayReturnCode are passed on to StartJobErrorHandler when the primary code is
			/// non-zero.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32		Length;
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public UInt16		HeadID;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerID;	
			[Endian(Endianness.BigEndian)]
			public Int32		Instance;	
			[Endian(Endianness.BigEndian)]
			public Int32		CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public UInt16		TemplateLength; 
			/* Start Remote Server Reply.			*/
			[Endian(Endianness.BigEndian)]
			public UInt16		ReplyID;	
			[Endian(Endianness.BigEndian)]
			public UInt16		PrimaryReturnCode;
			[Endian(Endianness.BigEndian)]
			public UInt16		SecondayReturnCode;
		};
	/* Exchange Request Work Structure						*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=34)]
		public struct EXCHANGE_REQUEST
		{
			/// <summary>
			/// Packs to 34 bytes: the 20-byte standard header followed by 14 bytes of exchange
			/// data. That 14 is the value ExchangeAttribute puts in TemplateLenghth.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32		Length;
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public UInt16		HeadID;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerID;	
			[Endian(Endianness.BigEndian)]
			public Int32		Instance;	
			[Endian(Endianness.BigEndian)]
			public Int32		CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public UInt16		TemplateLenghth; 
			/* Exchange Request Header.				*/
			[Endian(Endianness.BigEndian)]
			public UInt16		RequestID;	
			[Endian(Endianness.BigEndian)]
			public Int32		ClientCCSID;
			/// <summary>
			/// Four bytes filled with the decimal text of m_iNLV, converted with m_iCCSID.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=4, ArraySubType=UnmanagedType.U1) ]
			public byte[]		ClientNLV;		/* 'AAAA'				*/
			[Endian(Endianness.BigEndian)]
			public Int32		ClientVersion;	/* 1 or CYYMMDD			*/
			[Endian(Endianness.BigEndian)]
			public UInt16		ClientStreamLevel;
		};

		/* Exchange Reply Work Structure							*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=36)]
		public struct EXCHANGE_REPLY 
		{
			/// <summary>
			/// 36-byte exchange reply. ServerCCSID and ServerNLV become m_sHostPage and m_iHostNLV,
			/// and ReturnCode values 0 and 0x106 are both accepted.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32		Length;
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public UInt16		HeadID;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerID;	
			[Endian(Endianness.BigEndian)]
			public Int32		Instance;	
			[Endian(Endianness.BigEndian)]
			public Int32		CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public UInt16		TemplateLenghth; 
			/* Exchange Reply Header.				*/
			[Endian(Endianness.BigEndian)]
			public UInt16		ReplyID;	
			[Endian(Endianness.BigEndian)]
			public UInt16		ReturnCode;
			[Endian(Endianness.BigEndian)]
			public Int32		ServerCCSID;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=4, ArraySubType=UnmanagedType.U1) ]
			public byte[]		ServerNLV;		/* 'AAAA'				*/
			[Endian(Endianness.BigEndian)]
			public Int32		ServerVersion;	/* 1 or CYYMMDD			*/
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerStreamLevel;
		};

		/* END_JOB Request Work Structure								*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=20)]
		public struct END_JOB_REQUEST 
		{
			/// <summary>
			/// Only the standard header plus a request ID, 20 bytes in all. EndJob sends it and
			/// reads nothing back.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32		Length;
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public UInt16		HeadID;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerID;	
			[Endian(Endianness.BigEndian)]
			public Int32		Instance;	
			[Endian(Endianness.BigEndian)]
			public Int32		CorrelationID;	
			[Endian(Endianness.BigEndian)]
			public UInt16		TemplateLenghth; 
			/* END_JOB Request Header.				*/
			[Endian(Endianness.BigEndian)]
			public UInt16		RequestID;	
		};

		/* RCMD Request Work Structure							*/
		[StructLayout(LayoutKind.Sequential,Pack=1, Size=25)]
		public struct RCMD_REQUEST
		{
			/// <summary>
			/// The fixed part is followed directly by the encoded command bytes. InclLen counts
			/// those bytes plus its own 4 bytes and the 2-byte Code field.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public LONG		Length;			
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public USHORT		HeadID;		
			[Endian(Endianness.BigEndian)]
			public USHORT		ServerID;	
			[Endian(Endianness.BigEndian)]
			public LONG	    	Instance;	
			[Endian(Endianness.BigEndian)]
			public LONG		    CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public USHORT		TemplateLength; 
			/* Remote Command Request Header.		*/
			[Endian(Endianness.BigEndian)]
			public USHORT		RequestID;	
			public byte 			SuppressMessage;
			/* Remote Command Data.					*/
			[Endian(Endianness.BigEndian)]
			public LONG    		InclLen;		
			[Endian(Endianness.BigEndian)]
			public USHORT		Code;			/* 4353	- RSPH_CLI_CMD_CHAR	*/
		};

		/* RCMD Reply Work Structure							*/
		[StructLayout(LayoutKind.Sequential,Pack=1, Size=24)]
		public struct RCMD_REPLY 
		{
			/// <summary>
			/// 24-byte command reply. When ReturnCode is non-zero, MsgCnt message entries follow it
			/// in the buffer.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public LONG		Length;	
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public USHORT		HeadID;		
			[Endian(Endianness.BigEndian)]
			public USHORT		ServerID;	
			[Endian(Endianness.BigEndian)]
			public LONG		Instance;	
			[Endian(Endianness.BigEndian)]
			public LONG		CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public USHORT		TemplateLenghth; 
			/* Remote RCMD Reply Header.			*/
			[Endian(Endianness.BigEndian)]
			public USHORT		ReplyID;	
			[Endian(Endianness.BigEndian)]
			public USHORT		ReturnCode;
			[Endian(Endianness.BigEndian)]
			public USHORT		MsgCnt;
		};

		/* Start Program Work Structures							*/
		/*    Start Remote Server Request Work Structure		*/
		[StructLayout(LayoutKind.Sequential,Pack=1, Size=38)]
		public struct START_SERVER_REQUEST
		{
            /// <summary>
            /// 38-byte sign-on request with an embedded USERID. The password or pass-phrase struct
            /// is written immediately after it, and Length covers both parts.
            /// </summary>
            [Endian(Endianness.BigEndian)]
            public Int32		Length;
			/* Standard Header.						*/
			[Endian(Endianness.BigEndian)]
			public UInt16		HeadID;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ServerID;	
			[Endian(Endianness.BigEndian)]
			public Int32		Instance;	
			[Endian(Endianness.BigEndian)]
			public Int32		CorrelationID;	
			/* Start Remote Server Request Header.	*/
			[Endian(Endianness.BigEndian)]
			public UInt16		TemplateLength; 
			[Endian(Endianness.BigEndian)]
			public UInt16		RequestID;	
			public byte          PasswordEncrypted;//0,1,2,4,8
			public byte			Reply;
			/*   Start Program Request Data.		*/		
			[Endian(Endianness.BigEndian)]
			public USERID		UserID;
		};

		/*    Same as USERID Work Structure.			*/
		[StructLayout(LayoutKind.Sequential,Pack=1, Size=16)]
		public struct PASSWD
		{
			/// <summary>
			/// 16 bytes in all. Length 16 counts its own 4 bytes, the 2-byte code and the 10 text
			/// bytes.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32       Length;			 
			[Endian(Endianness.BigEndian)]
			public UInt16      Code;			 // PASS_CLI_CHAR
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=10) ]
			public byte[] Text;			
		};
        /*    Same as USERID Work Structure.			*/
        [StructLayout(LayoutKind.Sequential,Pack=1, Size=138)]
		public struct CLRPASSPHR
		{
			/// <summary>
			/// 138 bytes: length, code, CCSID and 128 text bytes. StartServer prefills the text
			/// with byte 64 before converting the pass-phrase into it.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32        Length;			
			[Endian(Endianness.BigEndian)]
			public UInt16      Code;			
			[Endian(Endianness.BigEndian)]
			public int         CCSID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= PASSWORDEXTSIZE, ArraySubType=UnmanagedType.U1)]
			public byte[]      Text;			//required to init all to 64.
		};

		/* Message Header Information.								*/
		[StructLayout(LayoutKind.Sequential,Pack=1, Size=41)]
		public struct MsgHdr
		{
			/// <summary>
			/// 41-byte header per returned message. SubTextLen bytes of substitution text and then
			/// TextLen bytes of message text follow each header, in that order.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32			InclLen;
			[Endian(Endianness.BigEndian)]
			public UInt16			Code;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=7, ArraySubType=UnmanagedType.U1) ]
			public byte[]		MsgID;			
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=2, ArraySubType=UnmanagedType.U1) ]
			public byte[]		MsgType;
			[Endian(Endianness.BigEndian)]
			public UInt16			MsgSeverity;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=10, ArraySubType=UnmanagedType.U1) ]
			public byte[]		MsgFile;		
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType=UnmanagedType.U1)]
			public byte[]		MsgLib;			
			[Endian(Endianness.BigEndian)]
			public UInt16			SubTextLen;
			[Endian(Endianness.BigEndian)]
			public UInt16			TextLen;		
		};
		/* Same as PASSWD Work Structure.							*/
		[StructLayout(LayoutKind.Sequential,Pack=1, Size=16)]		
		public struct USERID 
		{
			/// <summary>
			/// Same 16-byte shape as PASSWD. StartServer sets Length 16 and code 0x1104, and fills
			/// the 10 text bytes with the converted user name.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32				Length;
			[Endian(Endianness.BigEndian)]
			public UInt16			Code;			/* USER_CLI_CHAR		*/
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=10) ]
			public byte[]		Text;			
		};
/* RPC Specific Structures.								*/

		/* RPC Header.											*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=20)]
		public struct RPCHDR
		{
			/// <summary>
			/// First 20 bytes of a procedure-call request. HdrLen is the total request size
			/// including the template, every parameter block and the trailing zero byte.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32        HdrLen;			
			[Endian(Endianness.BigEndian)]
			public UInt16       HdrID;			
			[Endian(Endianness.BigEndian)]
			public UInt16       HdrSrvID;			
			[Endian(Endianness.BigEndian)]
			public Int32        HdrCSInst;			
			[Endian(Endianness.BigEndian)]
			public Int32        HdrCorID;			
			[Endian(Endianness.BigEndian)]
			public UInt16       HdrTmpLen;		
			[Endian(Endianness.BigEndian)]
			public UInt16       HdrReqID;			
		} ;

		/* RPC Template.										*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=23)]
		public struct RPCTMP
		{
			/// <summary>
			/// 23-byte template naming the program and library in 10 bytes each. Unused bytes are
			/// padded with 0x40, and the parameter count follows.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=10, ArraySubType=UnmanagedType.U1 ) ]
			public byte[]      TmpPgm;			
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=10, ArraySubType=UnmanagedType.U1 ) ]
			public byte[]      TmpLib;		
			public byte       TmpSupMsg;
			[Endian(Endianness.BigEndian)]
			public UInt16       TmpPrmCnt;
		};

		/* RPC Parameter.										*/
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=12)]
		public struct RPCPARM
		{
			/// <summary>
			/// 12-byte descriptor written before each parameter's data. This 12 is the constant
			/// added to InclLen in ConvertParameterToAS400Formats.
			/// </summary>
			[Endian(Endianness.BigEndian)]
			public Int32		InclLen;
			[Endian(Endianness.BigEndian)]
			public UInt16		Code;			
			[Endian(Endianness.BigEndian)]
			public Int32		ParmLen;		
			[Endian(Endianness.BigEndian)]
			public UInt16		ParmUsage;
		};

#endregion

		/// <summary>
		/// Only sets defaults; no network work happens until Connect.
		/// </summary>
		public NLRPC()
		{
			m_iCCSID = 37; // default
			m_iNLV = 0;
			m_iHostNLV = 0;
			m_sHostPage = 0;
			m_pProcedures = new List<RemoteProc>();

			if (DUMP_INOUT)
			{
				// GetTempFileName creates an empty file, so FileMode.Truncate finds an existing
				// file to open. Two separate files are made, one per direction.
				var fsin = new FileStream(Path.GetTempFileName(),FileMode.Truncate);
				var fsout = new FileStream(Path.GetTempFileName(),FileMode.Truncate);

				m_dumpinfile = new BinaryWriter(fsin);
				m_dumpoutfile = new BinaryWriter(fsout);
			}
		}
		/// <summary>
		/// Dispose(false) closes nothing. The finalizer closes the dump writers itself, and
		/// Dispose() never touches them.
		/// </summary>
		~NLRPC()
		{
			Dispose(false);
			if (DUMP_INOUT)
			{
				if (m_dumpinfile != null)
				{
					m_dumpinfile.Close();
				}
				if (m_dumpoutfile != null)
				{
					m_dumpoutfile.Close();
				}
			}
		}
		public void Dispose()
		{
			Dispose(true);
		}
		/// <summary>
		/// Closes the stream and then the client when disposing is true. It sends no end-job
		/// request; Disconnect does that before closing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_ClientStream != null)
				{
					m_ClientStream.Close();
				}
				if (m_Client != null)
				{
					m_Client.Close();
				}
			}
		}

		/// <summary>
		/// Appends without checking for duplicates. If two entries share an alias or name, GetProc
		/// returns the earlier one.
		/// </summary>
		public RemoteProc CreateProc(String ProcName,String Alias,String LibName)
		{
			var hProc = new RemoteProc();
			hProc.Name = ProcName;
			hProc.Alias = Alias;
			hProc.LibName = LibName;
			m_pProcedures.Add(hProc);
			return hProc;
		}
		public void DeleteProc(RemoteProc pProcedure)
		{
			m_pProcedures.Remove(pProcedure);
		}
		/// <summary>
		/// An entry with a non-blank Alias is matched only by that alias, using case-sensitive
		/// equality. Its Name is used only when Alias is blank. For example, Name "PGM1" with Alias
		/// "calc" is found by "calc" but not by "PGM1". Returns null when nothing matches.
		/// </summary>
		public RemoteProc GetProc(string pszProc)
		{
			foreach (var rp in m_pProcedures)
			{
				if (!String.IsNullOrWhiteSpace(rp.Alias))
				{
					if (rp.Alias == pszProc)
						return rp;
				}
				else if (!String.IsNullOrWhiteSpace(rp.Name)) 
				{
					if (rp.Name == pszProc)
						return rp;
				}
			}
			return null;
		}

		/// <summary>
		/// Order matters. The socket must exist before sign-on, and sign-on must succeed before the
		/// attribute exchange sets m_sHostPage, which later calls use for encoding. A failure in
		/// any step throws, and later steps are skipped.
		/// </summary>
		public void Connect(Connection connection)
		{			
			m_iCCSID = connection.HostCodePage;
			m_iNLV = connection.NLV;

			CreateTcpSession(connection);

			/* Start Server Job							*/
			StartServer(connection);
			ExchangeAttribute();
		}
		public void Disconnect()
		{
			Disconnect(false);
		}
		/// <summary>
		/// Sends the end-job request and then closes the stream and client. With ignoreExceptions
		/// false, an RpcException from EndJob is rethrown before anything is closed. With true,
		/// failures from both steps are swallowed.
		/// </summary>
		public void Disconnect(bool ignoreExceptions)
		{
			try
			{
				EndJob();
			}
			catch (RpcException)
			{
				if (!ignoreExceptions)
					throw;
			}
			try
			{
				if (m_ClientStream != null)
				{
					m_ClientStream.Close();
				}
				if (m_Client != null)
				{
					m_Client.Close();
				}
			}
			catch(Exception ex)
			{
				if (!ignoreExceptions)
					throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
			}
		}
		/// <summary>
		/// Decodes messageCount message entries from the reply window into strings of the form
		/// "MSGID text". It reads each 41-byte header, then the substitution text, then the message
		/// text, so the stream advances past every entry in sequence.
		/// </summary>
		private string[] SetResponseProperty(int messageCount, Stream stream) 
		{
			var messages = new List<String>();
			for (int nIndex = 0; nIndex < messageCount; ++nIndex) {
				// A fresh header buffer per message, filled by one Read from the in-memory reply
				// window.
				var buffer = new byte[Marshal.SizeOf(typeof(NLRPC.MsgHdr))];
				stream.Read(buffer, 0, buffer.Length);
                
				var hdr = MarshalHelper.RawDeserialize<NLRPC.MsgHdr>(buffer, true);
                // Converts the 7-byte message ID from m_sHostPage into text.
                var rpcReader = new RPCBinaryReader(hdr.MsgID,0);
                var msgId = rpcReader.ByteArrayToString(m_sHostPage,hdr.MsgID.Length);
				              
				var subMsgText = string.Empty;
				var msgText = string.Empty;
				// Substitution text is read and converted so the stream moves past it to the
				// message text. Only the message text goes into the result string.
				if (hdr.SubTextLen > 0) { 
					var subTextBuf = new byte[hdr.SubTextLen];
					stream.Read( subTextBuf, 0, subTextBuf.Length );

                    var subTextReader = new RPCBinaryReader(subTextBuf,0);
                    subTextReader.ByteArrayToString(m_sHostPage, subTextBuf.Length);
                }
				if (hdr.TextLen > 0) {
					var msgTextBuf = new byte[hdr.TextLen];
					stream.Read( msgTextBuf, 0, msgTextBuf.Length );

					var msgTextReader = new RPCBinaryReader(msgTextBuf,0);
                    var msg = msgTextReader.ByteArrayToString(m_sHostPage,msgTextBuf.Length);
                    msgText = msg;
                }
				// A message with TextLen 0 yields just the ID and a trailing space, for example
				// "CPF1234 ".
				messages.Add(String.Format("{0} {1}", msgId, msgText));
			}
			return messages.ToArray();
		}
#region "RPC_METHODS"
		/*
		 * ==============================================================================
		 * METHOD     : CallRemoteProcedure
	     *   DESCRIPTION: Call Remote Procedure
		 * ==============================================================================
		 */
		public void CallRemoteProcedure(RemoteProc pProcedure, bool wantMessages = true)
		{
			/* Send Request to Server									*/
			using( var ms = new MemoryStream())
			{
				// Runs first because it fills each parameter's Code, ParmVal, ParmLen and InclLen.
				// The header length and the per-parameter writes below depend on those values.
				ConvertParameterToAS400Formats(pProcedure.pParmList);

				// Total request size is 20 header bytes, plus 23 template bytes, plus the trailing
				// zero byte, plus the parameter blocks. With a ByteLength of 40 this gives 84.
				var hdrLength = Marshal.SizeOf(typeof(RPCHDR)) + Marshal.SizeOf(typeof(RPCTMP)) 
					+ 1/* NULL PARM */+ pProcedure.pParmList.ByteLength;

				var h = new RPCHDR();
				h.HdrLen    = (LONG)hdrLength;
				h.HdrID     = 0; // hex 0000
				h.HdrSrvID  = 57352; // DE08
				h.HdrCSInst = 0;
				h.HdrCorID  = 0;
				// Misnomer, previously considered to be 'Template Length',
				// but it is used for specifying (byte) length of input data
				// (at least for a repeat of the call when result is larger
				// than initial call). More specifically the value appears
				// to be the length of the input data +1
				h.HdrTmpLen = (USHORT) (Marshal.SizeOf(typeof(RPCTMP)) + 1);
				// The header is serialized and written first, so the length prefix leads the
				// request.
				h.HdrReqID  = 4099; // type 1003 hex
				var rpcHdrBuf = MarshalHelper.RawSerialize(h, true);
				ms.Write(rpcHdrBuf,0,rpcHdrBuf.Length);

				var t = new RPCTMP();
				t.TmpPgm     = new byte[PASSWORDSIZE];
				t.TmpLib     = new byte[USERNAMESIZE];
				// Names are upper-cased and converted with m_sHostPage into the 10-byte program
				// and library fields.
				RPCBinaryWriter.StringToByteArray((int)m_sHostPage,pProcedure.Name.ToUpper(),t.TmpPgm);
				RPCBinaryWriter.StringToByteArray((int)m_sHostPage,pProcedure.LibName.ToUpper(),t.TmpLib);
				// Replaces every zero byte in both fields with 0x40, so short names end up
				// blank-padded. "MYPGM" fills 5 bytes and the remaining 5 become 0x40.
				for(var i = 0;i < 10;i++)    // Pad with AS400 nulls
				{
					if (t.TmpPgm[i] == 0)
						t.TmpPgm[i] = 0x40;  /* Hex ebcdic blank   */
					if (t.TmpLib[i] == 0)
						t.TmpLib[i] = 0x40;  /* Hex ebcdic blank   */
				}
				// A value of 0 asks the server for messages and 1 suppresses them.
				t.TmpSupMsg  = (byte)(wantMessages ? 0 : 1);
				t.TmpPrmCnt  = (USHORT)pProcedure.pParmList.Count;

				var rpcTmpBuf = MarshalHelper.RawSerialize(t, true);
				ms.Write(rpcTmpBuf,0,rpcTmpBuf.Length);

				// Each parameter becomes a 12-byte descriptor, followed by its data unless it is
				// Out-only or has no value. The server finds parameter boundaries from these
				// descriptors.
				foreach(var p in pProcedure.pParmList)
				{
					var rpcParm = new RPCPARM();
					rpcParm.InclLen  = p.InclLen;
					rpcParm.Code     = p.Code;
					rpcParm.ParmLen  = p.ParmLen;
					rpcParm.ParmUsage  = p.ParmUsage;
					var rpcParmBuf = MarshalHelper.RawSerialize(rpcParm, true);
					ms.Write(rpcParmBuf,0,rpcParmBuf.Length);
					/* ***  Append data only if not Presentation Space		*/
					if (p.ParmUsage != RPCParameterUsage.Out && p.ParmVal != null)
					{
						ms.Write(p.ParmVal,0,p.ParmVal.Length);
					}
				}
				// null-termination of the input buffer
				ms.Write(new byte[1],0,1);
				try
				{
					var req = ms.ToArray();
					// The whole request goes out in one write. A socket failure is wrapped as a
					// general RpcException.
					m_ClientStream.Write( req, 0, req.Length);

					if (DUMP_INOUT)
					{
						m_dumpoutfile.Write(req.Length);
						m_dumpoutfile.Write(req,0,req.Length);
					}
				}
				catch(Exception ex)
				{
					throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
				}
			}
			/* ***  Receive Reply from Server							*/
			var buffer = new byte[16384];
			int bytesRead = 0;
			try
			{
				// Reads the 4-byte length prefix first so the rest of the reply can be read
				// exactly. ReadFully keeps reading until all 4 bytes arrive or the stream ends.
				bytesRead = ReadFully(buffer, 0, 4);
				// Big-endian decode of the prefix. Bytes 00 00 01 2C give 300.
				var replyLength = (buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3];
				// Replies larger than the initial 16384 bytes grow the buffer to the announced
				// length rather than being truncated.
				if (replyLength > buffer.Length)
					Array.Resize(ref buffer, replyLength);
				// If the stream ended before 4 bytes arrived, no body is read. The header checks
				// below then see a zero or short header.
				if (bytesRead == 4 && replyLength > 4)
					bytesRead += ReadFully(buffer, 4, replyLength - 4);

				if (DUMP_INOUT)
				{
					m_dumpinfile.Write(bytesRead);
					m_dumpinfile.Write(buffer,0,bytesRead);
				}

			}
			catch(Exception ex)
			{
				throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
			}

			/* ***	Check Reply Header	*/
			var rpchdrRpy = MarshalHelper.RawDeserialize<RPC_REPLY>(buffer, true);

			// A reply is rejected when its length is zero, its server ID is not DE08, or its reply
			// ID is neither 0x8003 nor 0x9003.
			if ( (rpchdrRpy.Length == 0) ||
				(rpchdrRpy.ServerID != 57352 ) ||
				((rpchdrRpy.ReplyID != 0x8003) && (rpchdrRpy.ReplyID != 0x9003)))
			{
				throw new RpcException(RuntimeErrors.RuntimeInvalidRpcReply, 
					new String[] { pProcedure.Name }); 
			}
			// The announced length must not exceed what was actually read. A connection that
			// closed mid-reply therefore ends here.
			if (rpchdrRpy.Length > bytesRead)   /* Incomplete response from server */
			{
				throw new RpcException(RuntimeErrors.RuntimeInvalidRpcReply, 
					new String[] { pProcedure.Name });
			}
			// Only taken when messages were requested. ErrorHandler throws in every case, so this
			// path never reaches output decoding. With wantMessages false, a non-zero return code
			// falls through to the parameter decoding below.
			if (wantMessages && rpchdrRpy.ReturnCode != 0)
			{

				if(rpchdrRpy.ReturnCount != 0)
				{
					// Messages start right after the 24-byte reply header.
					var toSkip = Marshal.SizeOf(typeof(RPC_REPLY));

					using (var ms = new MemoryStream(buffer,
						toSkip,buffer.Length - toSkip))
					{
						var messages = this.SetResponseProperty(rpchdrRpy.ReturnCount,ms);
					
						ErrorHandler(rpchdrRpy.ReturnCode,messages);
					}

				}
				else
				{
					ErrorHandler(rpchdrRpy.ReturnCode);
				}
			    return;
			}       

			// Output parameters are read from the bytes that follow the 24-byte reply header.
			using (var ms = new MemoryStream(buffer,
				Marshal.SizeOf(typeof(RPC_REPLY)),buffer.Length - Marshal.SizeOf(typeof(RPC_REPLY))))
			{
				/* Convert parameters from the AS/400 */
				foreach(var p in pProcedure.pParmList)
				{
					// Only Out and InOut parameters appear in the reply, in list order. In
					// parameters are skipped without consuming any bytes, so this order must match
					// the order the server writes.
					if (p.ParmUsage != RPCParameterUsage.In)
					{
						var rpcParm = new byte[Marshal.SizeOf(typeof(RPCPARM))];
						ms.Read(rpcParm,0,rpcParm.Length);
						var rcpParmOrig = MarshalHelper.RawDeserialize<RPCPARM>(rpcParm, true);
						// A negative length, or one larger than the bytes left in the window,
						// marks the reply as invalid before any array is allocated.
						if (rcpParmOrig.ParmLen < 0 || rcpParmOrig.ParmLen > ms.Length - ms.Position)
						{
							throw new RpcException(RuntimeErrors.RuntimeInvalidRpcReply, 
								new String[] { pProcedure.Name });
						}
						// The server's descriptor replaces the local one, and ParmVal becomes a
						// new array holding the returned data bytes.
						p.InclLen = rcpParmOrig.InclLen;
						p.Code = rcpParmOrig.Code;            
						p.ParmLen = rcpParmOrig.ParmLen;
						p.ParmUsage = rcpParmOrig.ParmUsage;
						p.ParmVal = new byte[rcpParmOrig.ParmLen];
						ms.Read(p.ParmVal,0,p.ParmVal.Length);
					}
				}
			}

			// Copies decoded values into the bound variables, and only after every output has been
			// read.
			ConvertAS400FormatsToParmType(pProcedure.pParmList);
		}

		/*
		 * ==============================================================================
        *   METHOD     : ~ConvertParameterToAS400Formats:
        *   DESCRIPTION: change parameters to correct format for AS/400
        *   PARAMETERS : VAR
        *   USED BY    : CallRemoteProcedure
        * ==============================================================================  */
		private void ConvertParameterToAS400Formats(RPCParameterList pParmList)
		{
			// Prepares every parameter in place before serialization. Input data is encoded into
			// ParmVal, while Out-only parameters get a length and no data.
			foreach(var p in pParmList)
			{
				Value? argVal = null;
				
				// Every parameter's descriptor code is set to the same value, whatever its type.
				p.Code = (UInt16)PHP.ParmType.Value;
				// In parameters take their literal value. The others read from the bound variable,
				// when there is one.
				if (p.ParmUsage == RPCParameterUsage.In)
					argVal = p.Val;
				else if (p.lv != null)
					argVal = p.lv.Get();

				/* ***  If it is an input or input-output parameter  */
				if (p.ParmUsage != RPCParameterUsage.Out)
				{
					// A missing or null value leaves ParmVal and ParmLen as they were. InclLen is
					// still recomputed from ParmLen.
					if (argVal.HasValue) {
						if (!argVal.Value.IsNull)
							writeValue(p, argVal.Value);
					}
					// InclLen is the data length plus the 12-byte descriptor. A 4-byte int gives
					// 16.
					p.InclLen = (Int32)(p.ParmLen) + 12;
				}
				else
				{
					// Out-only parameters send no data. Only the length the server should return
					// is worked out here.
					var type = p.ParmType;
					
					switch(type)
					{
						case (int)PHP.ParmType.StringA:
							var psz = argVal.HasValue ? (string)argVal : default(string);
							// A preset ParmLen is kept. Otherwise the current string's character
							// count becomes the expected length.
							if (p.ParmLen == 0) /* Allow user to override length */
								p.ParmLen = psz.Length;
							p.ParmVal = null;
							break;
						case (int)PHP.ParmType.StringU:
							var wcs = argVal.HasValue ? (string)argVal : default(string);
							if (p.ParmLen == 0) /* Allow user to override length */
								p.ParmLen = EBCDICTranscoders.ToBytes(m_sHostPage,wcs).Length;
							p.ParmVal = null;
							break;
						case (int)PHP.ParmType.Record:
							var rcd = argVal.HasValue ? (VRecord)argVal : default(VRecord);
							if (null != rcd) {
								// Record outputs use the serialized size of the bound record.
								p.ParmLen = SizeOfVRecord(rcd);
							}
							p.ParmVal = null;
							break;
						default:
							p.ParmVal = null;
							break;
					}
					// Only the 12-byte descriptor is sent for an Out-only parameter.
					p.InclLen = 12;
				}
			}
		}

		/*
		 * ==============================================================================
        *   METHOD     : ~ConvertAS400FormatsToParmType:
        *   DESCRIPTION: Convert values returned from AS/400 to correct formats
        *   PARAMETERS : VAR
        *   USED BY    : CallRemoteProcedure
        * ==============================================================================  */
		private void ConvertAS400FormatsToParmType(RPCParameterList pParmList)
		{
			// Writes back only parameters that have a bound variable and are InOut or Out. In
			// parameters and unbound parameters are left untouched.
			foreach(var p in pParmList)
			{
				if (p.lv != null)
				{
					if ((p.ParmUsage == RPCParameterUsage.InOut) ||
						(p.ParmUsage == RPCParameterUsage.Out))
					{
						var val = readValue(p);
						p.lv.Set(val);
					}
				}
			}
		}

		/* ==============================================================================
			METHOD     : CallRemoteCommand
			DESCRIPTION: execute remote command
		   ==============================================================================  */
		public void CallRemoteCommand(String command, bool wantMessages = true)
		{
			// Null, empty or whitespace-only commands are rejected before anything is sent.
			if (String.IsNullOrWhiteSpace(command))
			{
				throw new ArgumentException("command");
			}
                        
			/* the server requires a char command, so use
			 * 4353	- RSPH_CLI_CMD_CHAR	*/
			byte[] commandBytes = EBCDICTranscoders.ToBytes(m_sHostPage,command);

			/* Send Request to Server									*/

			using (var ms = new MemoryStream())
			{

				// Built from the same standard header as the other requests, with request ID
				// 0x1002, and the converted command text follows it directly.
				var req = new RCMD_REQUEST();
				// Total length is the marshalled size of the fixed struct plus the encoded command
				// bytes.
				req.Length = (Int32)Marshal.SizeOf(typeof(RCMD_REQUEST)) + (Int32)commandBytes.Length;
				req.HeadID = 0; // hex 0000
				req.ServerID = 57352; // DE08
				req.Instance = 0;
				req.CorrelationID = 0;
				/* Start Remote Server Request Header.	*/
				req.TemplateLength = 1; 
				req.RequestID = 0x1002; // type 1002 hex
				// As in procedure calls, 0 asks for messages and 1 suppresses them.
				if (wantMessages)
				{
					req.SuppressMessage = 0;
				}
				else
				{
					req.SuppressMessage = 1;
				}
				// Command data length plus 6 for the InclLen and Code fields. A 6-byte command
				// gives 12.
				req.InclLen = commandBytes.Length + 6;
				req.Code = 0x1101;

				var reqBuffer = MarshalHelper.RawSerialize(req, true);
				ms.Write(reqBuffer,0,reqBuffer.Length);
				ms.Write(commandBytes,0,commandBytes.Length);
	

				try
				{
					var sndBuffer = ms.ToArray();
					// Sent in one write, and a socket failure is wrapped as a general
					// RpcException.
					m_ClientStream.Write(sndBuffer, 0, sndBuffer.Length);
					
					if (DUMP_INOUT)
					{
						m_dumpoutfile.Write(sndBuffer.Length);
						m_dumpoutfile.Write(sndBuffer,0,sndBuffer.Length);
					}

				}
				catch(Exception ex)
				{
					throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
				}
			}

			/* ***  Receive Reply from Server							*/
			var buffer  = new byte[MAX_BUFFERLEN];
			try
			{
				// Uses the same length-prefix framing as CallRemoteProcedure: 4 bytes, grow the
				// buffer if needed, then read the remainder.
				var bytesRead = ReadFully(buffer, 0, 4);
				var replyLength = (buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3];
				if (replyLength > buffer.Length)
					Array.Resize(ref buffer, replyLength);
				if (bytesRead == 4 && replyLength > 4)
					bytesRead += ReadFully(buffer, 4, replyLength - 4);
				
				if (DUMP_INOUT)
				{					
                    m_dumpinfile.Write(bytesRead);
					m_dumpinfile.Write(buffer,0,bytesRead);
				}

			}
			catch(Exception ex)
			{
				throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
			}

			var rcmdRpy = MarshalHelper.RawDeserialize<RCMD_REPLY>(buffer, true);

			// A command reply must carry a non-zero length, server ID DE08 and reply ID 0x8002.
			if ( (rcmdRpy.Length == 0) ||
				(rcmdRpy.ServerID != 57352) ||
				(rcmdRpy.ReplyID != 0x8002))
			{
				throw new RpcException(RuntimeErrors.RuntimeInvalidRcmdReply, new String[] { command }); 
			}
			
			// Only when messages were wanted. ErrorHandler throws in every case, and with messages
			// suppressed a non-zero code returns normally.
			if (wantMessages && rcmdRpy.ReturnCode != 0)
			{

				if(rcmdRpy.MsgCnt != 0)
				{
					var toSkip = Marshal.SizeOf(typeof(RCMD_REPLY));
					using (var ms = new MemoryStream(buffer,
						toSkip,buffer.Length - toSkip))
					{
						var messages = SetResponseProperty(rcmdRpy.MsgCnt,ms);
						ErrorHandler(rcmdRpy.ReturnCode,messages);
					}
				}
				else
				{
					ErrorHandler(rcmdRpy.ReturnCode);
				}
			}
		}

		/// <summary>
		/// Repeats reads until count bytes arrive or the stream reports end with 0. It returns the
		/// number actually read, so a short total means the connection ended. For example, asking
		/// for 4 and receiving 3 then 1 returns 4.
		/// </summary>
		private int ReadFully(byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				var n = m_ClientStream.Read(buffer, offset + total, count - total);
				if (n <= 0)
					break;
				total += n;
			}
			return total;
		}

		/// <summary>
		/// Bounds the connect attempt with a timeout that the plain TcpClient connect does not
		/// offer.
		/// </summary>
		private TcpClient ConnectWithTimeout(IPAddress ipRemoteAddress, int port, TimeSpan timeout)
		{
			var client = new TcpClient(ipRemoteAddress.AddressFamily);
			IAsyncResult ar = client.BeginConnect(ipRemoteAddress, port , null, null);
			WaitHandle wh = ar.AsyncWaitHandle;
			try {
				// On expiry the half-open client is closed before the TimeoutException, so no
				// socket is left behind.
				if (!wh.WaitOne(timeout, false)) {
					client.Close();
					throw new TimeoutException(String.Format("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond {0}:{1}", ipRemoteAddress.ToString(), port));
				}
				// EndConnect rethrows any error from the connect itself, such as a refused
				// connection.
				client.EndConnect(ar);
			} finally {
				// Runs on success, timeout and failure alike, so the wait handle is released in
				// each case.
				wh.Close();
			}
			return client;
		}

		/// <summary>
		/// Produces a connected m_Client and m_ClientStream. It accepts a literal IP address or a
		/// host name, and tries each resolved address in turn.
		/// </summary>
		private void CreateTcpSession(Connection connection)
		{
			try
			{
				IEnumerator e;
				try
				{
					// A literal address is tried first. Parse throws FormatException for anything
					// else, which sends the name to DNS.
					var addr = IPAddress.Parse(connection.InternetAddress);

					e = new ArrayList { addr }.GetEnumerator();
				}
				catch (FormatException)
				{
					try
					{
						// Resolution failure is reported as an unknown-host RpcException, separate
						// from connect failures.
						e = Dns.GetHostEntry(connection.InternetAddress).AddressList.GetEnumerator();
					}
					catch (Exception ex)
					{
						throw new RpcException(RuntimeErrors.RuntimeUnknownHostException, ex);
					}
				}

				Exception lastError = null;
				bool connected = false;
				// Addresses are tried in resolver order. A failure is remembered and the next
				// address is tried, so only the last error is kept.
				while (e.MoveNext())
				{
					var addr = (IPAddress)e.Current;
					TcpClient tcpClient;
					try
					{
						tcpClient = ConnectWithTimeout(addr, connection.RPCPort, 
							TimeSpan.FromSeconds(connection.TimeoutSeconds));
					}
					catch (Exception ex)
					{
						lastError = ex;
						continue;
					}

					// The first connected client wins, and the remaining addresses are not tried.
					if (tcpClient.Connected)
					{
						m_Client = tcpClient;
						m_ClientStream = m_Client.GetStream();
						connected = true;
						break;
					}
				
				}
				// Throws only when nothing connected and at least one attempt failed. An empty
				// address list ends without an exception and leaves m_Client unset.
				if (!connected && lastError != null)
				{
					throw new RpcException(RuntimeErrors.RuntimeGeneralException, lastError);
				}
			}
			catch(RpcException) { throw; }
			catch (Exception ex)
			{
				// Any other failure is wrapped. RpcExceptions from the steps above pass through
				// unchanged through the catch just before this one.
				throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
			}
		}

		/// <summary>
		/// Returns false without doing anything.
		/// </summary>
		private bool SSLConnect()
		{
			return false;
		}
		private bool UserVerifyCert() {
			return false;
		}

		/// <summary>
		/// Sends the sign-on request with user ID and password, then checks the 24-byte reply. A
		/// non-zero primary return code is passed to StartJobErrorHandler.
		/// </summary>
		private void StartServer(Connection connection)
		{
			/* ***  Send Request to Server							*/
			LONG lLength;

			using (var ms = new MemoryStream())
			{
				/* Add Password length - 1 to the request length.			*/
				lLength = Marshal.SizeOf(typeof(START_SERVER_REQUEST)) 
						+ Marshal.SizeOf(typeof(PASSWD));

				// Plain-password request length is 38 + 16 = 54 bytes.
				var startReq = new START_SERVER_REQUEST();
				startReq.Length            = (Int32)lLength;
				startReq.HeadID             = 0; 
				startReq.ServerID           = 57352; // hex DE08
				startReq.Instance           = 0;
				startReq.CorrelationID      = 0;
				startReq.TemplateLength     = 2;
				startReq.RequestID          = 0x7002;
				startReq.PasswordEncrypted  = 0;
				startReq.Reply				= 1;
				startReq.UserID.Length      = 16;
				startReq.UserID.Code        = 0x1104;
				// The user ID field starts as ten 64 bytes, and the name converted with m_iCCSID
				// is written over it. Any positions the conversion does not fill keep the 64
				// padding.
				startReq.UserID.Text        = new byte[USERNAMESIZE] {64,64,64,64,64,64,64,64,64,64};

				RPCBinaryWriter.StringToByteArray(m_iCCSID, connection.Username, startReq.UserID.Text);

				// Passwords of up to 10 characters use the 16-byte PASSWD block with code 0x1105.
				// Longer ones use the pass-phrase block.
				if(connection.Password.Length <= PASSWORDSIZE)
				{
					var passWord  = new PASSWD();
					passWord.Length   = 16;
					passWord.Code     = 0x1105; 
					passWord.Text = new byte[PASSWORDSIZE] {64,64,64,64,64,64,64,64,64,64};
					RPCBinaryWriter.StringToByteArray(m_iCCSID, connection.Password, passWord.Text);
				
					var startBuffer = MarshalHelper.RawSerialize(startReq, true);
					ms.Write(startBuffer,0,startBuffer.Length);

					var passBuffer = MarshalHelper.RawSerialize(passWord, true);
					ms.Write(passBuffer,0,passBuffer.Length);
				}
				else
				{
					// Password phrase
					startReq.PasswordEncrypted    = 4; 
					// Pass-phrase branch. A 20-character pass-phrase gives a block Length of 20 +
					// 138 = 158.
					var passPhrase = new CLRPASSPHR();
					passPhrase.Code    = 0x111B;
					passPhrase.Length = connection.Password.Length + Marshal.SizeOf(typeof(CLRPASSPHR));
					passPhrase.CCSID   = m_iCCSID;
					passPhrase.Text  = Enumerable.Repeat((byte)64, PASSWORDEXTSIZE).ToArray();
					RPCBinaryWriter.StringToByteArray(m_iCCSID, connection.Password, passPhrase.Text);

					// The request length is recomputed because this block is 138 bytes instead of
					// 16. The result is 38 + 138 = 176.
					lLength = Marshal.SizeOf(typeof(START_SERVER_REQUEST)) + Marshal.SizeOf(typeof(CLRPASSPHR));
					startReq.Length = lLength;

					var startBuffer = MarshalHelper.RawSerialize(startReq, true);
					ms.Write(startBuffer,0,startBuffer.Length);

					var passBuffer = MarshalHelper.RawSerialize(passPhrase, true);
					ms.Write(passBuffer,0,passBuffer.Length);
				}

				try
				{
					var req = ms.ToArray();
					m_ClientStream.Write(req,0,req.Length);
					
					if (DUMP_INOUT)
					{
						// the sign-on request holds the credentials, so only its size is dumped
						m_dumpoutfile.Write(req.Length);
						// A zero-filled block of the same length keeps the dump format of a count
						// followed by that many bytes.
						m_dumpoutfile.Write(new byte[req.Length],0,req.Length);
					}
				}
				catch(Exception ex)
				{
					throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
				}
			}

			/* ***  Receive Reply from Server							*/
			var startRpy = new START_SERVER_REPLY();
			try
			{
				// A single Read fills the 24-byte buffer. The buffer is deserialized whatever
				// count was returned.
				var tmpBuf = new byte[Marshal.SizeOf(typeof(START_SERVER_REPLY))];
				var bytesRead = m_ClientStream.Read( tmpBuf, 0, tmpBuf.Length);

				if (DUMP_INOUT)
				{
					m_dumpinfile.Write(bytesRead);
					m_dumpinfile.Write(tmpBuf,0,bytesRead);
				}

				startRpy = MarshalHelper.RawDeserialize<START_SERVER_REPLY>(tmpBuf, true);
			}
			catch(Exception ex)
			{
				throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
			}

			// Check returned information	
			if ((startRpy.ServerID != 57352) || (startRpy.ReplyID != 0XF002))
			{
				throw new RpcException(RuntimeErrors.RuntimeInvalidStartProgramReply); 
			}
			// Some primary and secondary code pairs return from StartJobErrorHandler without
			// throwing. In that case StartServer returns normally and Connect continues to the
			// attribute exchange.
			if(startRpy.PrimaryReturnCode != 0)  //1,2, and 3 are different.
			{
				StartJobErrorHandler(startRpy.PrimaryReturnCode, startRpy.SecondayReturnCode);
			}
			/* Start of Server was successfull it can now be used.	*/
		}
		
		/// <summary>
		/// Writes a 20-byte end-job request and reads no reply. Its Length is RPCSERVER_OS400,
		/// whose value 20 equals the request's size.
		/// </summary>
		private void EndJob()
		{
			var tExchangeAttributes = new END_JOB_REQUEST();
			tExchangeAttributes.Length            = RPCSERVER_OS400;
			tExchangeAttributes.HeadID             = 0; 
			tExchangeAttributes.ServerID           = 57352; // hex DE08
			tExchangeAttributes.Instance           = 0;
			tExchangeAttributes.CorrelationID      = 0;
			tExchangeAttributes.TemplateLenghth    = 0; 
			tExchangeAttributes.RequestID          = 0x1004;
			
			try
			{
				var buffer = MarshalHelper.RawSerialize(tExchangeAttributes, true);
				m_ClientStream.Write(buffer,0,buffer.Length);
				if (DUMP_INOUT)
				{
					m_dumpoutfile.Write(buffer.Length);
					m_dumpoutfile.Write(buffer,0,buffer.Length);
				}
			}
			catch(Exception ex)
			{
				throw new RpcException(RuntimeErrors.RuntimeGeneralException, ex);
			}
		}

		/// <summary>
		/// Sends client code page, language and version, then adopts the server's code page and
		/// language from the reply. It must run after StartServer, and every later string
		/// conversion depends on its result.
		/// </summary>
		private void ExchangeAttribute()
		{
			var exAttr = new EXCHANGE_REQUEST();
			/* ***  Send Request to Server							*/
			exAttr.Length           = 34;
			exAttr.HeadID           = 0; 
			exAttr.ServerID         = 57352; // hex DE08
			exAttr.Instance         = 0;
			exAttr.CorrelationID    = 0;
			// Equals the 34-byte request minus the 20-byte standard header.
			exAttr.TemplateLenghth  = 14; 
			exAttr.RequestID        = 0x1001;
			exAttr.ClientCCSID      = m_iCCSID;
			exAttr.ClientNLV        = null;
			exAttr.ClientVersion    = 1; // why isn't this CYYMMDD ? 
			exAttr.ClientStreamLevel= 0;
			// Replaces the null set above with the fixed 4-byte field the layout requires.
			exAttr.ClientNLV = new byte[4]; /* NLV can only be 'AAAA'	*/
			
			// The language value travels as decimal text. For example, 2924 becomes four
			// characters converted with m_iCCSID.
			RPCBinaryWriter.StringToByteArray(m_iCCSID,m_iNLV.ToString(), exAttr.ClientNLV);
			try
			{
				var buffer = MarshalHelper.RawSerialize(exAttr, true);
				m_ClientStream.Write(buffer,0,buffer.Length);
				if (DUMP_INOUT)
				{
					m_dumpoutfile.Write(buffer.Length);
					m_dumpoutfile.Write(buffer,0,buffer.Length);
				}
			}
			catch(Exception ex)
			{
				throw new RpcException(RuntimeErrors.RuntimeGeneralException,ex);
			}

			/* ***  Receive Reply from Server							*/
			EXCHANGE_REPLY exAttrRpy;
			
			try
			{
				// One Read fills the 36-byte reply buffer before it is deserialized.
				var tmpBuf = new byte[Marshal.SizeOf(typeof(EXCHANGE_REPLY))];
				var bytesRead = m_ClientStream.Read(tmpBuf, 0, tmpBuf.Length);
				if (DUMP_INOUT)
				{
					m_dumpinfile.Write(bytesRead);
					m_dumpinfile.Write(tmpBuf,0,bytesRead);
				}

				exAttrRpy = MarshalHelper.RawDeserialize<EXCHANGE_REPLY>(tmpBuf, true);

			}
			catch(Exception ex)
			{
				throw new RpcException(RuntimeErrors.RuntimeGeneralException,ex);
			}

			// Stored before the header check. A reply whose NLV bytes do not parse as an integer
			// therefore raises the NLV error even when the header is also wrong.
			m_sHostPage = (SHORT)CodePage.GetCorrectedECP(exAttrRpy.ServerCCSID);
			if (!int.TryParse(EBCDICTranscoders.ToString(m_sHostPage,exAttrRpy.ServerNLV), out m_iHostNLV))
			{
				throw new RpcException(RuntimeErrors.RuntimeRPCServerNLVError);
			}

			// Check returned information
			if (exAttrRpy.ServerID != 0XDE08 || exAttrRpy.ReplyID != 0x8001)
			{
				throw new RpcException(RuntimeErrors.RuntimeRPCServerNLVError);
			}
			// Return code 0x106 is accepted alongside 0. Any other code throws through
			// ErrorHandler.
			if (exAttrRpy.ReturnCode != 0 && exAttrRpy.ReturnCode != 0x106)
				ErrorHandler(exAttrRpy.ReturnCode);
		}

        /*
		 * ==============================================================================
        *   METHOD     : StartJobErrorHandler:
        *   DESCRIPTION: Handles all the start job errors and throws an exception
        *   USED BY    : StartServer
        * ==============================================================================
        */
		private void StartJobErrorHandler(int PrimaryCode, int SecondaryCode)
		{
			// START_PROGRAM with the invalid-version, level or CCSID codes returns without
			// throwing, as do unlisted secondary codes under the three known primary codes. An
			// unknown primary code throws RuntimeRPCError4.
			switch (PrimaryCode)
			{
				case (int)RpcPrimaryCode.START_PROGRAM:	
					switch (SecondaryCode)
					{
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_INVALIDVERSION:
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_INVALIDLEVEL:
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_INVALIDCCSID:
							break;
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_INVALIDREPLY:
							throw new RpcException(RuntimeErrors.RuntimeInvalidStartProgramReply);
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_INVALIDPASSWORD:
							throw new RpcException(RuntimeErrors.RuntimeInvalidPassword);
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_INVALIDUSERID:
							throw new RpcException(RuntimeErrors.RuntimeInvalidUserId);
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_PASSWORDEXPIRED:
							throw new RpcException(RuntimeErrors.RuntimePasswordExpired);
						case (int)RpcStartProgramSecondaryCode.START_PROGRAM_PASSWORDLIMIT:
							throw new RpcException(RuntimeErrors.RuntimePasswordLimit);
					}
					break;
				case (int)RpcPrimaryCode.RPCSERVER_NLV:	
					if (SecondaryCode == (int)RpcNLVSecondaryCode.RPCSERVER_NLV_UNSUPPORTED)
						throw new RpcException(RuntimeErrors.RuntimeUnsupportedRPCNLV);
					if (SecondaryCode == (int)RpcNLVSecondaryCode.RPCSERVER_NLV_NOTINSTALLED)
						throw new RpcException(RuntimeErrors.RuntimeRPCError2);
						break;
				case (int)RpcPrimaryCode.RPCSERVEROS400: 
					switch (SecondaryCode)
					{
						case (int)RpcOS400ServerSecondaryCode.RPCSERVEROS400_COMMUNICATIONPROBLEM:
							throw new RpcException(RuntimeErrors.RuntimeRPCError3);
						case (int)RpcOS400ServerSecondaryCode.RPCSERVEROS400_QSERVER_FAILED:
							throw new RpcException(RuntimeErrors.RuntimeQserverFailed);
						case (int)RpcOS400ServerSecondaryCode.RPCSERVEROS400_QPGMMAIN_FAILURE:
							throw new RpcException(RuntimeErrors.RuntimeQPGMMainFailure);
					}
					break;
			default: 
				throw new RpcException(RuntimeErrors.RuntimeRPCError4);
			}
		}

        /*
		 * ==============================================================================
        *   METHOD     : ErrorHandler:
        *   DESCRIPTION: Handles all the RPC errors and throws an exception
        */
		private void ErrorHandler(int ReturnCode, String[] messages)
		{
			// Maps each known return code to its RuntimeErrors entry and attaches the decoded
			// messages. Every branch, including default, throws, so callers never continue after
			// calling it.
			switch (ReturnCode)
			{
				case (int)RpcClientErrCodes.UNKNOWNUSERID:
					throw new RpcException(RuntimeErrors.RuntimeUnknownUserId, messages);
				case (int)RpcClientErrCodes.INVALIDNLV:
					throw new RpcException(RuntimeErrors.RuntimeRPCServerNLVError, messages);
				case(int)RpcClientErrCodes.INCORRECTPASSWORD:
					throw new RpcException(RuntimeErrors.RuntimeIncorrectPassword, messages);
				case (int)RpcClientErrCodes.REVOKEDPROFILE:
					throw new RpcException(RuntimeErrors.RuntimeRevokedProfile, messages);
				case (int)RpcClientErrCodes.EXPIREDPASSWORD:
					throw new RpcException(RuntimeErrors.RuntimeExpiredPassword, messages);
				case (int)RpcClientErrCodes.UNABLETOCONVERTDATA:
					throw new RpcException(RuntimeErrors.RuntimeUnableToConvertData, messages);
				case (int)RpcClientErrCodes.LIMITEDUSER:
					throw new RpcException(RuntimeErrors.RuntimeLimitedUser, messages);		
				case (int)RpcClientErrCodes.INVALIDEXCHANGEATTRIBUTESREQUEST:
					throw new RpcException(RuntimeErrors.RuntimeInvalidExchangeAttributes, messages);							
				case (int)RpcClientErrCodes.INVALIDDATASREAMLEVEL:
					throw new RpcException(RuntimeErrors.RuntimeInvalidStreamLevel, messages);
				case (int)RpcClientErrCodes.ERROR:
					throw new RpcException(RuntimeErrors.RuntimeGeneralException, messages);
				case (int)RpcClientErrCodes.INVALIDVERSION:
					throw new RpcException(RuntimeErrors.RuntimeInvalidVersion, messages);
				case (int)RpcClientErrCodes.INVALIDCCSID:
					throw new RpcException(RuntimeErrors.RuntimeInvalidCCSID, messages);
				case (int)RpcClientErrCodes.NLVNOTINSTALLED:
					throw new RpcException(RuntimeErrors.RuntimeNLVNotInstalled, messages);	
				case (int)RpcClientErrCodes.UNABLETORESOLVEPROGRAM:
					throw new RpcException(RuntimeErrors.RuntimeUnableToResolveProgram, messages);
				case (int)RpcClientErrCodes.INVALIDSTARTSVRREQUEST:// Supplemental
					throw new RpcException(RuntimeErrors.RuntimeAttemptedStartProgramFailed, messages);
				case (int)RpcClientErrCodes.PROGRAMFAIL:
					throw new RpcException(RuntimeErrors.RuntimeProgramFail, messages);		
				case (int)RpcClientErrCodes.COMMANDFAIL:
					throw new RpcException(RuntimeErrors.RuntimeCommandFail, messages);		
				case (int)RpcClientErrCodes.INVALIDRESPONSE:
					throw new RpcException(RuntimeErrors.RuntimeInvalidResponse, messages);		
				case (int)RpcClientErrCodes.UNABLETOEXIT:
					throw new RpcException(RuntimeErrors.RuntimeUnableToExit, messages);		
				case (int)RpcClientErrCodes.INVALIDREQUEST:
					throw new RpcException(RuntimeErrors.RuntimeInvalidRequest, messages);
				case (int)RpcClientErrCodes.EXCEEDMAXNUMBERPARM:
					throw new RpcException(RuntimeErrors.RuntimeExceedMaxNumberParm, messages);
				case (int)RpcClientErrCodes.NOSSLSUPPORT:
					throw new RpcException(RuntimeErrors.RuntimeNoSSLSupport, messages);
				case (int)RpcClientErrCodes.FAILTOVERIFYCERTIFICATETRUST:
					throw new RpcException(RuntimeErrors.RuntimeFailToVerifyCertificateTrust, messages);
				case (int)RpcClientErrCodes.USERTERMINATED:
					throw new RpcException(RuntimeErrors.RuntimeUserTerminated, messages);
				default:
					throw new RpcException(RuntimeErrors.RuntimeUnknownRpcError, messages); 
			}

		}

		/// <summary>
		/// Used when the reply carries no messages, so the exception gets an empty message list.
		/// </summary>
		private void ErrorHandler(int ReturnCode) {
			ErrorHandler(ReturnCode, new String[] { });
		}
		/*
		 *==============================================================================
		* METHOD     : SizeOfBasicType()
		* DESCRIPTION: returns size of value, does not uses type id
		*==============================================================================
		*/
		private static int SizeOfBasicType(int iType)
		{
			// Native sizes: char 1, short 2, int 4, float 4, double 8. Any other type gives 0.
			switch (iType) 
			{
				case PHP.C_CHAR :
					return Marshal.SizeOf(typeof(byte));
				case PHP.SHORT : 
					return Marshal.SizeOf(typeof(short));
				case PHP.INT: 
					return Marshal.SizeOf(typeof(int));
				case PHP.FLOAT: 
					return Marshal.SizeOf(typeof(float));
				case PHP.DOUBLE: 
					return Marshal.SizeOf(typeof(double));
			}
			return 0;
		}

		/*
		 * ==============================================================================
		 * METHOD     : SizeOfStringType()
		 * DESCRIPTION: returns size of value, does not uses type id
		 * ==============================================================================
		 */	
		private static int SizeOfStringType(int iType, int length)
		{
			// Adds one to the length before sizing. Length 5 gives 6 bytes for StringA and 12 for
			// StringU at 2 bytes per char.
			switch (iType) 
			{
				case PHP.StringA: 
						return ((length + 1) * Marshal.SizeOf(typeof(byte)));
				case PHP.StringU: 
					return ((length + 1) * Marshal.SizeOf(typeof(char)));				
			}
			return 0;
		}

		/*
		 * ==============================================================================
        * METHOD     : SizeOfVRecord()
        * DESCRIPTION: return RPC size of VRecord
        * ==============================================================================  */
		private static int SizeOfVRecord(VRecord pRecord)
		{
			// A record's size is the sum of its element sizes, with nested records included
			// recursively.
			int iSize=0;

			for(int i=0; i < pRecord.Count;i++)
				iSize += SizeOfVElement(pRecord[i]);

			return iSize;
		}

		private static int SizeOfVElement(VElement pElement)
		{
			// Out elements add nothing, matching writeVElement, which skips them.
			if (pElement.Definition.Usage == (int)ixrinia.Objects.VRecordUsage.Out) 
				return 0;

			switch (pElement.Definition.TypeInt)
			{ 
				case PHP.DOUBLE:
				case PHP.C_CHAR:
				case PHP.SHORT:
				case PHP.INT:
				case PHP.FLOAT: 
					return SizeOfBasicType(pElement.Definition.TypeInt);        
				case PHP.StringA: 
				case PHP.StringU: 
					// Fixed strings are sized from their declared Length, not their current value.
					if (pElement.Definition.IsFixed)	
						return SizeOfStringType(pElement.Definition.TypeInt, pElement.Definition.Length);
					// Variable strings pass the value's length plus one, and SizeOfStringType adds
					// one more. "abc" sizes to 5 for StringA and 10 for StringU.
					return SizeOfStringType(pElement.Definition.TypeInt, ((string)pElement.Value).Length + 1);			
				case PHP.Record:	
					// Elements with a user type recurse into the contained record. Any other
					// record element is sized from its value.
					if (null != pElement.Definition.UserType)
						return SizeOfVRecord((VRecord)pElement.Value);
					// otherwise it "passes through"
					return SizeOfValue(pElement.Value);
			}
			return 0;
		}

		private static int SizeOfValue(Value value)
		{
			// Strings here pass their plain length, so "abc" gives 4 for StringA and 8 for
			// StringU.
			switch (value.Type)
			{
				case PHP.DOUBLE:
				case PHP.C_CHAR:
				case PHP.SHORT:
				case PHP.INT:
				case PHP.FLOAT: 
					return SizeOfBasicType(value.Type);        
				case PHP.StringA: 
				case PHP.StringU:
					return SizeOfStringType(value.Type, ((string)value).Length);
				case PHP.Record:	
					return SizeOfVRecord((VRecord)value);
			}
			return 0;
		}

		/// <summary>
		/// Fills elements in record order from one sequential reader. The field order must match
		/// what the server returns.
		/// </summary>
		private void readVRecord(VRecord pRecord, RPCBinaryReader pSrc)
		{
			int i;
			for (i=0; i < pRecord.Count; i++)
				readVElement(pRecord[i],pSrc);
		}

		private void readVElement(VElement pElement, RPCBinaryReader pSrc)
		{
			// Each case consumes bytes from the shared reader position and replaces the element's
			// value. Nested records are filled in place.
			int iType = pElement.Definition.TypeInt;
			switch (iType)
			{
				case PHP.C_CHAR:
					{
						byte cBuf;
						cBuf=pSrc.ByteArrayToByte();
						pElement.Value = Value.From(cBuf);
						break;
					}
				case PHP.SHORT:
					{
						short sBuf;
						sBuf=pSrc.ByteArrayToShort();
						pElement.Value = Value.From(sBuf);
						break;
					}
				case PHP.INT:
					{
						int iBuf;
						iBuf=pSrc.ByteArrayToInt();
						pElement.Value = Value.From(iBuf);
						break;
					}
				case PHP.FLOAT:
					{
						float fBuf;
						fBuf=pSrc.ByteArrayToFloat();
						pElement.Value = Value.From(fBuf);
						break;
					}
				case PHP.DOUBLE:
					{
						double dBuf;
						dBuf=pSrc.ByteArrayToDouble();
						pElement.Value = Value.From(dBuf);
						break;
					}
				case PHP.StringA:
				case PHP.StringU:
					{
						int iLen=0;
						// A fixed string of Length 10 reads 10 bytes for StringA or 20 for
						// StringU. Variable strings use the current value's length, so "abc" reads
						// 3 or 6. Conversion uses m_iCCSID, not m_sHostPage.
						if (pElement.Definition.IsFixed)
							iLen=SizeOfStringType(iType, pElement.Definition.Length-1);
						else
							iLen=SizeOfStringType(iType, ((string)pElement.Value).Length-1);

						pElement.Value = Value.From(pSrc.ByteArrayToString((SHORT)m_iCCSID,iLen));
						break;
					}
				// The existing nested record object is reused and refilled, so the element keeps
				// the same VRecord reference.
				case PHP.Record:
					{
						var vrec = (VRecord)pElement.Value;
						readVRecord(vrec, pSrc);
						break;
					}
			}
		}

		private Value readValue(RPCParameter param)
		{
			// Decodes one output parameter from the ParmVal set by CallRemoteProcedure. Strings
			// use ParmLen as their byte count.
			var iNumBytes = param.ParmLen;
			var iType = param.ParmType;

			var pSrc = new RPCBinaryReader(param.ParmVal,0);

			switch (iType)
			{
				case PHP.C_CHAR:
				{
					return Value.From(pSrc.ByteArrayToByte());
				}
				case PHP.SHORT: 
				{				
					return Value.From(pSrc.ByteArrayToShort());
				}
				case PHP.INT: 
				{
					return Value.From(pSrc.ByteArrayToInt());
				}			
				case PHP.FLOAT: 
				{
					return Value.From(pSrc.ByteArrayToFloat());
				}
				case PHP.DOUBLE: 
				{
					return Value.From(pSrc.ByteArrayToDouble());
				}				
				case PHP.StringA:
				case PHP.StringU: 
				{
					// Plain strings convert exactly ParmLen returned bytes with m_sHostPage.
					return Value.From(pSrc.ByteArrayToString(m_sHostPage,iNumBytes));
				}				
				case PHP.Record: 
				{
					// The bound record is refilled in place and then returned, so the Set that
					// follows stores the same object. A null record is returned unchanged.
					var val = param.lv.Get();
					VRecord pRecord = (VRecord)val;
					if (null != pRecord)
					{
						readVRecord(pRecord, pSrc);
					}
					return val;
				}
			    default:  
					// Types without a case yield default(Value).
					return default(Value);
			}
		}

		private void writeVRecord(VRecord pRecord, RPCBinaryWriter pDest)
		{
			for (int i = 0; i < pRecord.Count; ++i)
				writeVElement(pRecord[i],pDest);
		}

		private void writeVElement(VElement pElement,RPCBinaryWriter pDest) 
		{
			// Out elements send no bytes, matching their zero size in SizeOfVElement.
			if (pElement.Definition.Usage == (int)ixrinia.Objects.VRecordUsage.Out)
				return;

			switch (pElement.Definition.TypeInt)
			{
				case PHP.C_CHAR:  
					{
						var cBuf = (byte)pElement.Value;
						pDest.ByteToByteArray(cBuf);
						break;
					}
				case PHP.SHORT: 
					{
						var sBuf = (short)pElement.Value;
						pDest.ShortToByteArray(sBuf);
						break;
					}
				case PHP.INT:  
					{
						var iBuf = (int)pElement.Value;
						pDest.IntToByteArray(iBuf);
						break;
					}
				case PHP.FLOAT:  
					{
						var fBuf = (float)pElement.Value;
						pDest.FloatToByteArray(fBuf);
						break;
					}
				case PHP.DOUBLE:  {
						var dBuf = (double)pElement.Value;
						pDest.DoubleToByteArray(dBuf);
						break;
					}
				case PHP.StringA:  
				case PHP.StringU:  
				{
					// By-reference strings are left out of the serialized record.
					if (pElement.Definition.IsByRef)
						break;
					// Writes the value's length minus one through SizeOfStringType, converted with
					// m_iCCSID. "abc" gives 3 bytes for StringA and 6 for StringU.
					var iLength = SizeOfStringType(pElement.Definition.TypeInt,((string)pElement.Value).Length-1);
					pDest.StringToByteArray((SHORT)m_iCCSID,(string)pElement.Value,iLength);
					break;
				}
				case PHP.Record: 
				{
						var pRecordSrc = (VRecord)pElement.Value;
						writeVRecord(pRecordSrc,pDest);
					break;
				}
				default:
					break;
			}
		}

		/// <summary>
		/// Serializes one input value into param.ParmVal, and ParmLen ends up equal to the byte
		/// count written. Types without a case clear both fields.
		/// </summary>
		private void writeValue(RPCParameter param, Value argVal)
		{
			using (var ms = new MemoryStream())
			{
				var pDest = new RPCBinaryWriter(ms);

				var iType = param.ParmType;

				switch (iType)
				{
					case PHP.C_CHAR:
						{
							var cBuf = (byte)argVal;
							pDest.ByteToByteArray(cBuf);
							break;
						}
					case PHP.SHORT: 
						{
							var sBuf = (short)argVal;
							pDest.ShortToByteArray(sBuf);
							break;
						}
					case PHP.INT: 
						{
							var iBuf = (int)argVal;
							pDest.IntToByteArray(iBuf);
							break;
						}
					case PHP.FLOAT:
						{
							// The value is taken as a double and then narrowed to float before
							// writing.
							var fBuf = (float)(double)argVal;
							pDest.FloatToByteArray(fBuf);
							break;
						}
					case PHP.DOUBLE:
						{
							var dBuf = (double)argVal;
							pDest.DoubleToByteArray(dBuf);
							break;
						}
					case PHP.StringA:
					case PHP.StringU:
						var strVal = (string)argVal;
						int len = strVal.Length;
						// Strings shorter than ParmLen are right-padded with spaces to ParmLen
						// characters, and exactly ParmLen is passed as the length. With ParmLen 8,
						// "ABC" becomes "ABC     ".
						if (len < param.ParmLen)
						{
							String appendStr = String.Format("".PadLeft(param.ParmLen - len, ' '));
							strVal += appendStr;
						}
						pDest.StringToByteArray(m_sHostPage,strVal,param.ParmLen);
						break;
					case PHP.Record:
						var pRecord = (VRecord)argVal;
						if (null != pRecord)
						{
							// Set for the record case, but both fields are overwritten after the
							// switch by what was actually written.
							param.ParmLen = SizeOfVRecord(pRecord);
							param.ParmVal = new byte[param.ParmLen];
							writeVRecord(pRecord, pDest);
						}
						break;
					default:
						// Returns before the final assignment, so ParmVal stays null and ParmLen
						// 0.
						param.ParmLen = 0;
						param.ParmVal = null;			
						return;
				}
				// The bytes written decide the final ParmVal and ParmLen. This replaces any
				// earlier length, including the padded string length.
				param.ParmVal = ms.ToArray();
				param.ParmLen  = param.ParmVal.Length;
			}
		}

		/// <summary>
		/// Returns the client language value given to Connect, not the value the server reported.
		/// </summary>
		public int NLV()
		{
			return m_iNLV;
		}

#endregion 
	}
}
