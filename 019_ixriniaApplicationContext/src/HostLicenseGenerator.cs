using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Logic for connecting with IBM i to Generate Host License Keys.
	/// </summary>
	public class HostLicenseGenerator
	{
		#region Fields
		// Company product ID.
		private const string PRODID 		= "1NWLOOK";
		// Vendor data (blank).
		private const string VENDDATA 		= "        ";
		// Feature codes.
		private const string SMARTCLIENT	= "5001";
		private const string STANDARD		= "5002";
		private const string ENTERPRISE		= "5003";
		private const string SOARCHITECT	= "5004";
		private const string LITECLIENT		= "5005";
		private const string ILOOK			= "5006";
		private const string LOOKDIRECT		= "5010";
		private const string OPENLOOK		= "5011";

		// Serial # and Processor # wildcards. 
		// Could put serial # and processor # of IBM i here (as per QLZAGENK).
		private readonly string				m_StrSerial;
		private readonly string				m_StrProcessor;

		// Code page for host.
		private short      					m_SHostPage;
		// Processing status.
		private string						m_StrStatus;
		// Runs the asynchronous RPC calls; makes their TCP clients.
		private readonly IDispatcher		m_Dispatcher;
		private readonly Func<ITcpClient>	m_CreateTcpClient;
		
		#endregion Fields

		#region Constructor

		/// <summary>
		/// Simple Constructor for the host license key generator.
		/// </summary>
		public HostLicenseGenerator()
		{
			m_StrStatus		= "";
			m_StrSerial		= "*LOCAL";
			m_StrProcessor	= "*ANY";
			m_Dispatcher	= NullDispatcher.Instance;
			m_CreateTcpClient = () => new TelnetTcpClient(DebugSingleton.LoggerFactory);
		}

		/// <summary>
		/// The calls run through the given dispatcher over TCP clients of the given factory.
		/// </summary>
		public HostLicenseGenerator(IDispatcher dispatcher, Func<ITcpClient> createTcpClient)
			: this()
		{
			m_Dispatcher	= dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
			m_CreateTcpClient = createTcpClient ?? throw new ArgumentNullException(nameof(createTcpClient));
		}

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// The current status of the generator. Fetched while License Wizard
		/// displays processing.
		/// </summary>
		public string Status
		{
			get => m_StrStatus;
		}

		#endregion Public Properties
		
		#region Private Methods
		/// <summary>
		/// Issue call to IBM i to verify we can communicate with the host
		/// Remote Command Server.
		/// </summary>
		/// <returns>
		/// Rpc object needs to be created on heap. On error it is destroyed
		/// and the exception rethrown.
		/// </returns>
		private Rpc Connect(Connection connection)
		{
			var rpc = (Rpc)null;

			// Open communications to IBM i.
			try
			{
				// On the heap so we can destroy it as required.
				rpc		= new Rpc(m_CreateTcpClient);
				m_Dispatcher.Run(() => rpc.ConnectAsync(connection), CancellationToken.None);

				// Kept for every later EBCDIC conversion, so it must be set before any remote call
				// is built.
				m_SHostPage	= (short)connection.HostCodePage;
				this.Message("Connected as '{0}'.\r\n", connection.Username);
			}
			catch (RpcException rpccErr)
			{
				// Handle error - {Connect} maybe called from different application domain
				// so we can notify caller that error occurred.
				rpc?.Dispose();
				// Cleared so no disposed object can be returned; the throw below passes the error
				// on.
				rpc = null;

				// Report exception message.
				this.Message(rpccErr.Message);

				// Display error information.
				if (rpccErr.SockError == (int)SocketError.ConnectionRefused)
				{
					this.Message("\r\n");
					this.Message("The connection has been refused by IBM i. This\r\n");
					this.Message("usually means that the TCP/IP Remote Command Server\r\n");
					this.Message("has not been started or the port specified is incorrect.\r\n");
					this.Message("\r\n");
					this.Message("Ensure the Remote Command Server is started by issuing\r\n");
					this.Message("the command:\r\n");
					this.Message("    STRHOSTSVR *RMTCMD\r\n");
					this.Message("\r\n");
					this.Message("Check the port the Remote Command Server is using by\r\n");
					this.Message("issuing the command:\r\n");
					this.Message("    WRKTCPSTS OPTION(*CNN)\r\n");
					this.Message("and then press F14 to display the port for as-rmtcmd.\r\n");
					this.Message("\r\n");
				}
				else if (rpccErr.SockError != 0)
				{
					this.Message("Unable to connect - ({0}).\r\n", rpccErr.SockError);
					this.Message("        {0}.\r\n", ((SocketError)rpccErr.SockError).ToString());
				}
				// Host-side messages follow the socket details so the status reads general to
				// specific.
				rpccErr.Messages?.ToList().ForEach(message =>
											{
												this.Message(message);
											});
				throw;
			}
			catch (Exception)
			{
				// Handle error - {Connect} maybe called from different application domain
				// so we can notify caller that error occurred.
				rpc?.Dispose();
				rpc = null;
				throw;
			}
			return rpc;
		}

		#endregion Private Methods

		#region Platform methods
		/// <summary>
		/// Issue call to QLZAGENK to generate key string.
		/// </summary>
		/// <param name="connection">
		/// Connection object.
		/// </param>
		/// <param name="version">
		/// Version - 520, 530 etc.
		/// </param>
		/// <param name="vendorPassword">
		/// Vendor password.
		/// </param>
		/// <param name="featureLimits">
		/// Collection of Feature and its limit (number of users).
		/// </param>
		/// <param name="expiry">
		/// Expiry date.
		/// </param>
		/// <returns>
		/// True if success.
		/// </returns>
		public bool GenerateKey(Connection connection, string version,
								string vendorPassword, 
								System.Collections.Generic.IEnumerable<FeatureLimit> featureLimits,
								string expiry)
		{
			// Materialised once because the limits are searched many times and then looped over
			// for the host calls.
			var featureLimitsArray = featureLimits as FeatureLimit[] ?? featureLimits.ToArray();
			try
			{
				// A failed connect rethrows, which the catch below turns into a status message, so
				// nothing is generated.
				using var rpc = Connect(connection);
				this.Message("Generate license key\r\n");

				// Display values to controller.
				this.Message("\tProduct ID:\t{0}.\r\n",								PRODID);
				this.Message("\tRelease:\t\t{0}.\r\n",								version);
				this.Message("\tFeatures:\t\t{0} {1}.\r\n",							SMARTCLIENT, STANDARD);
				// First throws if a feature code is absent, so every feature shown must be present
				// in the limits or no key is generated.
				this.Message("\tliteclient Usage Limit:\t{0}.\r\n",					featureLimitsArray.First(x => x.Feature == LITECLIENT).Limit);

				// Version must be numeric; a non-numeric value throws here and ends with only a
				// message in the status.
				var iVersion = int.Parse(version);
				if (iVersion >= 1020)
				{
					this.Message("\tNewlook Smartclient Usage Limit:\t{0}.\r\n",			featureLimitsArray.First(x => x.Feature == SMARTCLIENT).Limit);
					this.Message("\tNewlook Standard Usage Limit:\t{0}.\r\n",				featureLimitsArray.First(x => x.Feature == STANDARD).Limit);
					this.Message("\tNewlook Enterprise Usage Limit:    \t{0}.\r\n",			featureLimitsArray.First(x => x.Feature == ENTERPRISE).Limit);
					this.Message("\tNewlook Developer Usage Limit:\t{0}.\r\n",			featureLimitsArray.First(x => x.Feature == SOARCHITECT).Limit);
				}
				else if (iVersion >= 800)
				{
					this.Message("\tsmartclient Usage Limit:\t{0}.\r\n",				featureLimitsArray.First(x => x.Feature == SMARTCLIENT).Limit);
					this.Message("\tnewlook Standard Usage Limit:\t{0}.\r\n",			featureLimitsArray.First(x => x.Feature == STANDARD).Limit);
					this.Message("\tnewlook Enterprise Usage Limit:    \t{0}.\r\n",		featureLimitsArray.First(x => x.Feature == ENTERPRISE).Limit);
					this.Message("\tsoarchitect Usage Limit:\t{0}.\r\n",				featureLimitsArray.First(x => x.Feature == SOARCHITECT).Limit);
				}
				else
				{
					this.Message("\tnewlook SmartClient Usage Limit:\t{0}.\r\n",		featureLimitsArray.First(x => x.Feature == SMARTCLIENT).Limit);
					this.Message("\tnewlook Standard Usage Limit:\t{0}.\r\n",			featureLimitsArray.First(x => x.Feature == STANDARD).Limit);
					this.Message("\tnewlook Enterprise Usage Limit:    \t{0}.\r\n",		featureLimitsArray.First(x => x.Feature == ENTERPRISE).Limit);
					this.Message("\tsoarchitect Usage Limit:\t{0}.\r\n",				featureLimitsArray.First(x => x.Feature == SOARCHITECT).Limit);
				}
				if (iVersion >= 1020)
				{
					this.Message("\tNewlook Direct Usage Limit:\t{0}.\r\n",				featureLimitsArray.First(x => x.Feature == LOOKDIRECT).Limit);
					this.Message("\tOpenlook Usage Limit: \t{0}.\r\n",					featureLimitsArray.First(x => x.Feature == OPENLOOK).Limit);
				}
				else
				{
					this.Message("\tlookdirect Usage Limit:\t{0}.\r\n",					featureLimitsArray.First(x => x.Feature == LOOKDIRECT).Limit);
					this.Message("\topenlook Usage Limit: \t{0}.\r\n",					featureLimitsArray.First(x => x.Feature == OPENLOOK).Limit);
				}
				this.Message("\tilook Usage Limit:    \t{0}.\r\n",					featureLimitsArray.First(x => x.Feature == ILOOK).Limit);
				this.Message("\tSerial No:\t\t{0}.\r\n",								m_StrSerial);
				this.Message("\tProcessor:\t{0}.\r\n",								m_StrProcessor);
				this.Message("\tExpiry Date:\t{0}.\r\n",								expiry);
				this.Message("\r\n");
				this.Message("IBM i Serial #    {0}\r\n",								m_StrSerial);
				this.Message("Newlook version\t\t{0}.\r\n",							version);
				this.Message("\r\n");
				// Call QLZAGENK
				foreach (var featureLimit in featureLimitsArray)
				{
					// One host call per feature; a failure stops the loop, leaving keys for
					// earlier features already reported.
					CallQlzagenk(rpc, PRODID, version, featureLimit.Feature,
								 vendorPassword, featureLimit.Limit,
								 m_StrSerial, m_StrProcessor, expiry);
					this.Message("\r\n");
				}
			}
			catch (Exception exc)
			{
				// Errors only reach the caller through Status; this method returns true even on
				// failure.
				this.Message(exc.Message);
			}

			this.Message("Finished.\r\n");
			return true;
		}

		/// <summary>
		/// Call QLZAGENK
		/// 
		/// QLZAGENK - Generate vendor application license key.
		/// 
		/// Parameters
		///		Input	 17A	Product Identifier
		///		Format - PPPPPPPRRRRRRFFFF
		///				 PPPPPPP	- Product ID
		///				 RRRRRR		- Release
		///				 FFFF		- Feature 
		///		Input	 8A		Format of key information
		///		Input	 45A	Key information
		///		Input	 8A		Format of generated key
		///		Output   39A    Generated key
		///		Output   4B     Length of generated key
		///		Input	 8A		Required format of key
		///		I/O      16A    Returned license key
		/// -----------------------------------------------------------------
		/// </summary>
		private void CallQlzagenk(Rpc rpc, string pszProdId, string pszRelease, string pszFeature,
								  string pszVendPwd, int lMaxUsers, string pszSerial, string pszProcessor, string pszExpiry)
		{
			var remoteProcedure = new HostProgramCall { Name = "QLZAGENK", LibName = "*LIBL" };

			// Product identifier - (17A) Input.
			var acPrdCode = new string(' ', 17).ToCharArray();
			var acProdId  = pszProdId.ToCharArray();
			var acRelease = pszRelease.ToCharArray();
			var acFeature = pszFeature.ToCharArray();
			// Fixed 17-char layout: product ID at 0-6, release at 7-12, feature at 13-16, rest
			// blank. Longer inputs overflow and throw, e.g. a 7-char ID plus 6-char release plus
			// 4-char feature fills it exactly.
			Array.Copy(acProdId, 0, acPrdCode, 0, acProdId.Length);
			Array.Copy(acRelease, 0, acPrdCode, 7, acRelease.Length);
			Array.Copy(acFeature, 0, acPrdCode, 13, acFeature.Length);
			var abPrdCode = EBCDICTranscoders.ToBytes(m_SHostPage, new string(acPrdCode));

			remoteProcedure.pParmList.AddParameter(  new RPCParameter{ ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_INPUT,
											ParmVal		= abPrdCode,
											ParmLen		= abPrdCode.Length });

			// Format of current key = 'LICT0100'. 8A - Input
			var acCurrent = EBCDICTranscoders.ToBytes(m_SHostPage, "LICT0100");

			remoteProcedure.pParmList.AddParameter(  new RPCParameter { ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_INPUT,
																ParmVal = acCurrent,
																ParmLen = acCurrent.Length });

			// Key information - 45 Bytes (Input).
			var acKeyInfo = EBCDICTranscoders.ToBytes(m_SHostPage, new string(' ', 45));
			// Big-endian 4-byte value 45, the total length of the key information block.
			var acOffset  = new byte[] { 0x00, 0x00, 0x00, 45 };
			// BitConverter yields host byte order, so on little-endian hardware 10 users is 0A 00
			// 00 00 and the reverse below makes it 00 00 00 0A for the host.
			var acMaxusrs = BitConverter.GetBytes(lMaxUsers);
			// Reverse the array (little endian <=> big endian).
			Array.Reverse(acMaxusrs);

			var acExpire     = EBCDICTranscoders.ToBytes(m_SHostPage, pszExpiry);
			var acVendPasswd = EBCDICTranscoders.ToBytes(m_SHostPage, pszVendPwd);
			var acReserved   = EBCDICTranscoders.ToBytes(m_SHostPage, new string(' ', 8));
			var acSerial     = EBCDICTranscoders.ToBytes(m_SHostPage, pszSerial);
			var acProcessor  = EBCDICTranscoders.ToBytes(m_SHostPage, pszProcessor);
			var acVendData   = EBCDICTranscoders.ToBytes(m_SHostPage, VENDDATA);

			// Key info layout: offset 0-3, max users 4-7, expiry from 8, vendor password from 15,
			// reserved/serial from 25, processor from 33, vendor data from 37, within 45 bytes.
			Array.Copy(acOffset,     0, acKeyInfo,  0, acOffset.Length);
			Array.Copy(acMaxusrs,    0, acKeyInfo,  4, acMaxusrs.Length);
			Array.Copy(acExpire,     0, acKeyInfo,  8, acExpire.Length);
			Array.Copy(acVendPasswd, 0, acKeyInfo, 15, acVendPasswd.Length);
			Array.Copy(acReserved,   0, acKeyInfo, 25, acReserved.Length);
			// Serial is written at the same offset as the reserved blanks, overwriting them; a
			// serial longer than 8 bytes runs into the processor field.
			Array.Copy(acSerial,     0, acKeyInfo, 25, acSerial.Length);
			Array.Copy(acProcessor,  0, acKeyInfo, 33, acProcessor.Length);
			Array.Copy(acVendData,   0, acKeyInfo, 37, acVendData.Length);

			remoteProcedure.pParmList.AddParameter(  new RPCParameter { ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_INPUT,
																ParmVal = acKeyInfo,
																ParmLen = acKeyInfo.Length });

			// New format = 'LICC0100'. Input.
			var acNewFormat = EBCDICTranscoders.ToBytes(m_SHostPage, "LICC0100");

			remoteProcedure.pParmList.AddParameter(  new RPCParameter { ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_INPUT,
																ParmVal = acNewFormat,
																ParmLen = acNewFormat.Length });

			// Generated key string - 39 bytes. Output.
			var oRPCParm = new RPCParameter {  ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_RETURN,
												ParmVal = null,
												ParmLen = 39 };
			remoteProcedure.pParmList.AddParameter(oRPCParm);

			// ... and its length (39 bytes). 
			var acGenKeyLen = new byte[] { 0x00, 0x00, 0x00, 39 };
			remoteProcedure.pParmList.AddParameter(  new RPCParameter { ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_RETURN,
																ParmVal = acGenKeyLen,
																ParmLen = acGenKeyLen.Length });

			// Required key format = 'LICK0100'. 8A - Input
			var acRequired = EBCDICTranscoders.ToBytes(m_SHostPage, "LICK0100");

			remoteProcedure.pParmList.AddParameter(  new RPCParameter { ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_INPUT,
																ParmVal = acRequired,
																ParmLen = acRequired.Length });

			// Returned license key - 16A. Input/Output.
			var acLicKey = new byte[16];
			remoteProcedure.pParmList.AddParameter(  new RPCParameter { ParmUsage = RPCPARM_USAGE.RPC_PARM_USAGE_RETURN_INPUT,
																ParmVal = acLicKey,
																ParmLen = acLicKey.Length });

			// Do the call.
			CallRemoteProcedure(rpc, remoteProcedure);

			// Extract license key and expiry date.
			var acGenKey 	= new byte[17];
			var acGenExpiry = new byte[12];
			// The key is read from bytes 8-24 and the expiry from bytes 26-37 of the 39-byte
			// output, so ParmVal must hold at least 38 bytes after the call.
			Array.Copy(oRPCParm.ParmVal,  8, acGenKey,   0, acGenKey.Length);
			Array.Copy(oRPCParm.ParmVal, 26, acGenExpiry, 0, acGenExpiry.Length);

			var strGenKey 	= EBCDICTranscoders.ToString(m_SHostPage, acGenKey);
			var strGenExpiry= EBCDICTranscoders.ToString(m_SHostPage, acGenExpiry);

			string szPdtName;
			if (string.CompareOrdinal(pszFeature, ILOOK) == 0)
				szPdtName = "ilook";
			else if (string.CompareOrdinal(pszFeature, LOOKDIRECT) == 0)
				szPdtName = "lookdirect";
			else if (string.CompareOrdinal(pszFeature, LITECLIENT) == 0)
				szPdtName = "liteclient";
			else if (string.CompareOrdinal(pszFeature, SMARTCLIENT) == 0)
			{
				szPdtName = "smartclient";
				// Release prefixes V5-V7 rename the feature for display only; the key request
				// itself is unaffected.
				if (   string.CompareOrdinal(pszRelease.Substring(0, 2), "V7") == 0
					|| string.CompareOrdinal(pszRelease.Substring(0, 2), "V6") == 0
					|| string.CompareOrdinal(pszRelease.Substring(0, 2), "V5") == 0)
					szPdtName = "Standard edition";
			}
			else if (string.CompareOrdinal(pszFeature, STANDARD) == 0)
			{
				szPdtName = "newlook standard";
				if (string.CompareOrdinal(pszRelease.Substring(0, 2), "V8") == 0)
					szPdtName = "newlook";
				if (   string.CompareOrdinal(pszRelease.Substring(0, 2), "V7") == 0
					|| string.CompareOrdinal(pszRelease.Substring(0, 2), "V6") == 0
					|| string.CompareOrdinal(pszRelease.Substring(0, 2), "V5") == 0)
					szPdtName = "Professional edition";
			}
			else if (string.CompareOrdinal(pszFeature, ENTERPRISE) == 0)
			{
				if (   string.CompareOrdinal(pszRelease.Substring(0, 2), "V8") == 0
					|| string.CompareOrdinal(pszRelease.Substring(0, 2), "V7") == 0
					|| string.CompareOrdinal(pszRelease.Substring(0, 2), "V6") == 0)
					szPdtName = "centric";
				// This assignment always runs, so enterprise is always shown as "newlook
				// enterprise" whatever the release.
				szPdtName = "newlook enterprise";
			}
			else if (string.CompareOrdinal(pszFeature, OPENLOOK) == 0)
				szPdtName = "openlook";
			else
				szPdtName = "soarchitect";

			// Display actual values to controller.
			this.Message("{0} users                {1}\r\n", szPdtName, lMaxUsers);
			// Splits the 17-char key as 6-6-5, e.g. "ABCDEFGHIJKLMNOPQ" shows as
			// ABCDEF-GHIJKL-MNOPQ.
			this.Message("{0} license key          {1,6}-{2,6}-{3,6}\r\n", 	szPdtName, strGenKey.Substring(0, 6), strGenKey.Substring(6, 6),
																			strGenKey.Substring(12));
			// Seven nines marks a key with no expiry, so no date is shown.
			if (string.CompareOrdinal(pszExpiry, "9999999") == 0)
			{
				this.Message("{0} expiry date          \r\n", szPdtName);
				this.Message("(leave expiry date blank when prompted by the License Wizard)\r\n");
			}
			else
			{
				// Expiry is read as CYYMMDD: first char '1' gives 20xx, otherwise 19xx; e.g.
				// "1251231" shows Day 31 Month 12 Year 2025.
				this.Message("{0} expiry date          Day {1,2} Month {2,2} Year {3,2}{4,2}\r\n", 
							szPdtName, pszExpiry.Substring(5), pszExpiry.Substring(3, 2), 
							(pszExpiry[0] == '1' ? "20" : "19"), pszExpiry.Substring(1, 2));
				this.Message("(enter date in IBM i's system value 'QDATFMT' format)\r\n");

			}
		}

		private void CallRemoteProcedure(Rpc rpc, HostProgramCall remoteProcedure, bool wantMessages = true)
		{
			try
			{
				m_Dispatcher.Run(() => rpc.CallRemoteProcedureAsync(remoteProcedure, remoteProcedure.pParmList, wantMessages), CancellationToken.None);
			}
			catch (RpcException rpccErr)
			{
				// A non-zero socket error is a transport failure; otherwise the program itself
				// reported an error and its messages are listed.
				if (rpccErr.SockError != 0)
				{
					this.Message("Unable to call program '{0}' - '{1}' ({2}).\r\n",
						remoteProcedure.Name, rpccErr.Message, rpccErr.SockError);
					throw;
				}

				this.Message("Program '{0}' returned: {1} ({2}).\r\n", 
					remoteProcedure.Name, rpccErr.Message, rpccErr.ErrorCode);
				if (rpccErr.Messages != null)
				{
					foreach (var str in rpccErr.Messages)
					{
						this.Message("\t{0}\r\n", str);
					}
				}
				throw;
			}
		}
		#endregion Platform methods

		#region Message methods
		/// <summary>
		/// Add a message to status users may choose to display.
		/// </summary>
		/// <param name="format">
		/// Status message (in parameters if configured).
		/// </param>
		/// <param name="args">
		/// Parameters for format.
		/// </param>
		private void Message(string format, params object[] args)
		{
			// Status only grows; each generator instance accumulates the full report across calls.
			m_StrStatus += string.Format(format, args);
		}
		#endregion Message methods

		#region HostLicenseGenerator.FeatureLimit

		/// <summary>
		/// Feature - limit for that feature.
		/// </summary>
		public struct FeatureLimit
		{
			private readonly string m_Feature;
			private readonly int m_Limit;

			/// <summary>
			/// The feature associated with this feature limit.
			/// </summary>
			public string Feature => this.m_Feature;

			/// <summary>
			/// Number of users etc.
			/// </summary>
			public int Limit => this.m_Limit;

			/// <summary>
			/// Construct a feature limit.
			/// </summary>
			/// <param name="feature">
			/// Feature code - 5001 etc.
			/// </param>
			/// <param name="limit">
			/// Number of users.
			/// </param>
			public FeatureLimit(string feature, int limit)
			{
				this.m_Feature	= feature;
				this.m_Limit	= limit;
			}
		}

		#endregion HostLicenseGenerator.FeatureLimit
	}
}
