/*
 * Drives a fixed sequence of host-side setup steps for product licensing over the injected IRpc
 * connection: creating a library and message file, adding message descriptions, creating or
 * deleting product definitions and loads, changing object descriptions, packaging, adding license
 * information and adding license keys. Each public step builds its CL command text or its list of
 * EBCDIC-encoded parameter buffers with the host code page given at construction. The private
 * wrappers log a failure through the message callback and rethrow it, and most public steps then
 * swallow the RpcException, so one failed step does not stop a caller from running the next. The
 * only state shared between calls is m_VenData, which GetPartitionIDAsync may overwrite and
 * CallAddLicKeyAsync sends as VNDDTA, so the partition lookup must run first for the partition
 * value to be used.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace ixrinia.License
{
    /// <summary>
    /// Holds no connection state of its own beyond the injected IRpc, so the order in which a
    /// caller runs these steps is entirely up to the caller.
    /// </summary>
    public class HostLicenseRpcCommands
    {
        /// <summary>
        /// Padded to 10 characters so that appending it to the 10-character "NEWLOOK110" produces
        /// one 20-character value, which several procedures below take as their first parameter.
        /// </summary>
        const string LIBRARY = "NEWLOOK   ";
        const string LIBRARY_SHORT = "NEWLOOK";
        const string VENDPWD = "VENDOR_PWD";
        const string VENDDATA = "        ";
        /// <summary>
        /// Sent as the text-description parameter to both QSZCRTPD and QSZCRTPL, so both objects
        /// end up with the same description.
        /// </summary>
        const string OBJDESC = "ixrinia product suite version 11.0           ";
        const string PARTITIONID = "PARTITION ID:";
        /// <summary>
        /// Every command and procedure call in this class goes through this connection; the
        /// wrappers below add only logging around it.
        /// </summary>
        private readonly IRpc m_Rpc;
        /// <summary>
        /// Code page passed to every EBCDICTranscoders.ToBytes call, so all text parameters and
        /// struct fields are encoded the same way.
        /// </summary>
        private readonly short m_sHostPage;

        /// <summary>
        /// Starts as VENDDATA and is replaced only when GetPartitionIDAsync parses an integer
        /// partition ID; CallAddLicKeyAsync reads it, while QSZCRTPL still uses the VENDDATA
        /// constant directly.
        /// </summary>
        private string m_VenData = VENDDATA;

        /// <summary>
        /// May be null; message() then does nothing visible.
        /// </summary>
        private readonly HostLicenseMessageDelegate m_MessageCallback;

        /// <summary>
        /// Stores its arguments without validating them; a null rpc fails only when the first call
        /// is made.
        /// </summary>
        public HostLicenseRpcCommands(IRpc rpc, short hostPage, HostLicenseMessageDelegate messageCallback)
        {
            m_Rpc = rpc;
            m_sHostPage = hostPage;
            m_MessageCallback = messageCallback;
        }
        
        /// <summary>
        /// Returns normally whether or not the library was created, because the RpcException is
        /// caught and ignored after the wrapper has logged it.
        /// </summary>
        public async Task CallCrtLibAsync()
        {
            try
            {
                message("Create library.\r\n");
                // wantMessages is false here, as in the delete calls, so host messages are not
                // requested for this command.
                await CallRemoteCommandAsync($"CRTLIB NEWLOOK TEXT('newlook')", false);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Runs with wantMessages false and ignores failure, so it can be used before
        /// CallCrtMsgFAsync whether or not the message file exists.
        /// </summary>
        public async Task CallDltMsgFAsync()
        {
            try
            {
                message("Delete message file.\r\n");
                await CallRemoteCommandAsync("DLTMSGF MSGF(NEWLOOK/NLMSG)", false);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// The message file goes into the NEWLOOK library, so the host can create it only once that
        /// library exists.
        /// </summary>
        public async Task CallCrtMsgFAsync()
        {
            try
            {
                message("Create message file.\r\n");
                await CallRemoteCommandAsync(
                    "CRTMSGF MSGF(NEWLOOK/NLMSG) TEXT('newlook message file')");
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// The six message IDs are added in the order 5001, 5004, 5005, 5010, 5006, 5011, the same
        /// order in which CallQLZADDLIAsync walks the feature IDs.
        /// </summary>
        public async Task CallAddMsgDAsync()
        {
            message("Add message descriptions.\r\n");
            // One try covers all six commands, so the first ADDMSGD that fails skips every one
            // after it, and the method still returns normally.
            try
            {
                await CallRemoteCommandAsync(
                    "ADDMSGD MSGID(NL05001) MSGF(NEWLOOK/NLMSG) MSG('smartclient')");
                await CallRemoteCommandAsync(
                    "ADDMSGD MSGID(NL05004) MSGF(NEWLOOK/NLMSG) MSG('developer')");
                await CallRemoteCommandAsync(
                    "ADDMSGD MSGID(NL05005) MSGF(NEWLOOK/NLMSG) MSG('liteclient')");
                await CallRemoteCommandAsync(
                    "ADDMSGD MSGID(NL05010) MSGF(NEWLOOK/NLMSG) MSG('lookdirect')");
                await CallRemoteCommandAsync(
                    "ADDMSGD MSGID(NL05006) MSGF(NEWLOOK/NLMSG) MSG('ilook')");
                await CallRemoteCommandAsync(
                    "ADDMSGD MSGID(NL05011) MSGF(NEWLOOK/NLMSG) MSG('openlook')");
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Sends the same 20-character name-plus-library value as the create call, then a zeroed
        /// 16-byte buffer, and ignores any failure.
        /// </summary>
        public async Task CallQSZDLTPDAsync()
        {
            try
            {
                RemoteProc remoteProc;

                var remoteProcParams = new RPCParameterList();

                // Resolving through *LIBL leaves it to the host's library list to locate the
                // program.
                remoteProc = new RemoteProc { Name = "QSZDLTPD", LibName = "*LIBL" };

                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, $"NEWLOOK110{LIBRARY}");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length });

                // Every remote procedure call in this class ends with a zeroed 16-byte buffer
                // marked ParmUsage 3.
                var tempParmBuf2 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length });

                message("Delete product definition.\r\n");
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams, wantMessages: false);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Passes nine parameters in a fixed order; the host reads them by position, so inserting,
        /// removing or reordering any of them changes what every later parameter means.
        /// </summary>
        public async Task CallQSZCRTPDAsync()
        {
            try
            {
                var remoteProc = new RemoteProc { Name = "QSZCRTPD", LibName = "*LIBL" };

                var remoteProcParams = new RPCParameterList();

                message("Create product definition.\r\n");

                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, $"NEWLOOK110{LIBRARY}");

                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length });

                // This fixed-width text is sent exactly as written, so its spacing and length have
                // to stay unchanged.
                var tempParmBuf2 = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M0NLMSG     1995      *CURRENT  971001*YES*PHONE    61355501234                                ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length });

                var tempParmBuf3 = EBCDICTranscoders.ToBytes(m_sHostPage, "0000NL05001*ALWDYNNAM5001                0001NL05004*ALWDYNNAM5004                0002NL05005*ALWDYNNAM5005                0003NL05010*ALWDYNNAM5010                0004NL05006*ALWDYNNAM5006                0005NL05011*ALWDYNNAM5011                ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf3, ParmLen = tempParmBuf3.Length });

                // A raw 4-byte big-endian value, sent without transcoding, unlike the text
                // parameters around it.
                var nPackeg = new byte[] { 0x00, 0x00, 0x00, 0x06 };
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = nPackeg, ParmLen = nPackeg.Length });

                var tempParmBuf5 = EBCDICTranscoders.ToBytes(m_sHostPage, "*IBMLNG 0000        ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf5, ParmLen = tempParmBuf5.Length });

                var nPackeg2 = new byte[] { 0x00, 0x00, 0x00, 0x01 };
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = nPackeg2, ParmLen = nPackeg2.Length });

                var tempParmBuf7 = EBCDICTranscoders.ToBytes(m_sHostPage, OBJDESC);
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf7, ParmLen = tempParmBuf7.Length });

                var tempParmBuf8 = EBCDICTranscoders.ToBytes(m_sHostPage, $"*USE      ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf8, ParmLen = tempParmBuf8.Length });

                var tempParmBuf9 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf9, ParmLen = tempParmBuf9.Length });


                // Unlike the delete calls, this uses the default wantMessages of true, so host
                // messages come back with a failure and get logged.
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Mirrors CallQSZDLTPDAsync with a different program name: same two parameters, no host
        /// messages requested, and failures ignored.
        /// </summary>
        public async Task CallQSZDLTPLAsync()
        {
            try
            {
                var remoteProc = new RemoteProc { Name = "QSZDLTPL", LibName = "*LIBL" };
                var remoteProcParams = new RPCParameterList();
                message("Delete product load.\r\n");

                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, $"NEWLOOK110{LIBRARY}");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length });

                var tempParmBuf2 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length });

                await CallRemoteProcedureAsync(remoteProc, remoteProcParams, wantMessages: false);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Sends thirteen positional parameters; blank text fields and zeroed 4-byte buffers still
        /// have to be present because the host reads them by position.
        /// </summary>
        public async Task CallQSZCRTPLAsync()
        {
            try
            {
                var remoteProc = new RemoteProc { Name = "QSZCRTPL", LibName = "*LIBL" };

                var remoteProcParams = new RPCParameterList();

                message("Create product load.\r\n");


                // Sends only the 10-character name, without the LIBRARY suffix that the other
                // product calls append.
                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, "NEWLOOK110");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length });


                var tempParmBuf2 = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M00000*CODE     *CODEDFT*PHONE    61355501234   V3R1M0                      ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length });


                // VENDDATA followed by two spaces gives a 10-character field; the partition value
                // held in m_VenData is not used here.
                var tempParmBuf3 = EBCDICTranscoders.ToBytes(m_sHostPage, $"{VENDDATA}  ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf3, ParmLen = tempParmBuf3.Length });


                var tempParmBuf4 = EBCDICTranscoders.ToBytes(m_sHostPage, "*PRDDFN   *DVLLIB   *NONE     ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf4, ParmLen = tempParmBuf4.Length });


                var tempParmBuf5 = EBCDICTranscoders.ToBytes(m_sHostPage, "                              ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf5, ParmLen = tempParmBuf5.Length });

                // Zeroed 4-byte buffers are sent as raw bytes without transcoding.
                var nPackeg = new byte[4];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = nPackeg, ParmLen = nPackeg.Length });


                var tempParmBuf7 = EBCDICTranscoders.ToBytes(m_sHostPage, "                    ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf7, ParmLen = tempParmBuf7.Length });

                var nPackeg2 = new byte[4];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = nPackeg2, ParmLen = nPackeg2.Length });


                var tempParmBuf9 = EBCDICTranscoders.ToBytes(m_sHostPage, "                                                                                                                      ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf9, ParmLen = tempParmBuf9.Length });

                var nPackeg3 = new byte[4];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = nPackeg3, ParmLen = nPackeg3.Length });


                var tempParmBuf11 = EBCDICTranscoders.ToBytes(m_sHostPage, OBJDESC);
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf11, ParmLen = tempParmBuf11.Length });


                var tempParmBuf12 = EBCDICTranscoders.ToBytes(m_sHostPage, "*USE      ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf12, ParmLen = tempParmBuf12.Length });


                var tempParmBuf13 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf13, ParmLen = tempParmBuf13.Length });

                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Leaves m_VenData unchanged on every failure path, whether the call throws, no messages
        /// come back, the marker is missing, no period follows it, or the text is not an integer.
        /// </summary>
        public async Task GetPartitionIDAsync()
        {
            try
            {
                message("Using partition (LPAR) based licensing.\r\n");
                message("Getting partition information.\r\n");
                // The command is sent only to collect the message texts it returns.
                var rc = await CallRemoteCommandMessages("CALL QSYS/QLZARCAPI");
                if (rc != null)
                {
                    // The messages are joined with no separator, so a marker split across two
                    // consecutive messages is still found.
                    var messageText = string.Join("", rc);
                    if (string.IsNullOrEmpty(messageText))
                    {
                        return;
                    }

                    // For joined text "...PARTITION ID: 3. ...", this finds the marker, steps past
                    // its 13 characters, reads up to the next '.', and trims " 3" to "3".
                    var nStartPos = messageText.IndexOf(PARTITIONID, StringComparison.Ordinal);
                    if (nStartPos < 0)
                    {
                        return;
                    }

                    nStartPos += PARTITIONID.Length;
                    var nEndPos = messageText.IndexOf(".", nStartPos, StringComparison.Ordinal);
                    if (nEndPos < 0)
                    {
                        return;
                    }

                    var partitionStr = messageText.Substring(nStartPos, nEndPos - nStartPos).Trim();
                    // Only text that int.TryParse accepts is stored, and it is stored as the
                    // trimmed string rather than the parsed number.
                    if (int.TryParse(partitionStr, out _))
                    {
                        m_VenData = partitionStr;
                    }
                }
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Calls QLICOBJD twice with the same parameter list, first with "*PRDLOD   " and then with
        /// "*PRDDFN   "; if the first call fails, the exception skips the second.
        /// </summary>
        public async Task CallQLICOBJDAsync()
        {
            try
            {
                var remoteProc = new RemoteProc { Name = "QLICOBJD", LibName = "*LIBL" };

                var remoteProcParams = new RPCParameterList();

                CHGOBJINFO chgobjinfo;

                message("Change product description.\r\n");

                // Unlike the other calls, the list starts with a 10-byte zeroed buffer marked
                // ParmUsage 2.
                var numOfParmsOut = new byte[10];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 2, ParmVal = numOfParmsOut, ParmLen = numOfParmsOut.Length });

                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, $"NEWLOOK110{LIBRARY}");
                var parameter2 = new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length };
                remoteProcParams.Add(parameter2);

                var tempParmBuf2 = EBCDICTranscoders.ToBytes(m_sHostPage, $"*PRDLOD   ");
                var parameter3 = new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length };
                remoteProcParams.Add(parameter3);


                // The value 3 matches the three key records that follow, and each record's length
                // field equals its data length: 4 for "0000", 4 for "5001" and 13 for
                // "1NWLOOKV1R0M0".
                chgobjinfo.numkey = new byte[] { 0x00, 0x00, 0x00, 0x03 };
                chgobjinfo.prdid = EBCDICTranscoders.ToBytes(m_sHostPage, $"0000");
                chgobjinfo.prdid_rec.key = new byte[] { 0x00, 0x00, 0x00, 0x0D };
                chgobjinfo.prdid_rec.length = new byte[] { 0x00, 0x00, 0x00, 0x04 };
                chgobjinfo.prdlodid = EBCDICTranscoders.ToBytes(m_sHostPage, $"5001");
                chgobjinfo.prdlodid_rec.key = new byte[] { 0x00, 0x00, 0x00, 0x0C };
                chgobjinfo.prdlodid_rec.length = new byte[] { 0x00, 0x00, 0x00, 0x04 };
                chgobjinfo.licprog = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M0");
                chgobjinfo.licprog_rec.key = new byte[] { 0x00, 0x00, 0x00, 0x05 };
                chgobjinfo.licprog_rec.length = new byte[] { 0x00, 0x00, 0x00, 0x0D };

                // Serialization follows the field declaration order in CHGOBJINFO, not the order
                // of the assignments above.
                var chgobjinfo_size = MarshalHelper.RawSerialize(chgobjinfo, true);
                var parameter = new RPCParameter { ParmUsage = 1, ParmVal = chgobjinfo_size, ParmLen = chgobjinfo_size.Length };
                remoteProcParams.Add(parameter);

                var tempParmBuf3 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf3, ParmLen = tempParmBuf3.Length });

                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);

                // ParmLen is set only when a parameter is created, so a replacement value has to
                // encode to the same length; both object types here are 10 characters.
                parameter2.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"NEWLOOK110{LIBRARY}");

                parameter3.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, $"*PRDDFN   ");

                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Sends three fixed text parameters and the trailing error buffer, and ignores any failure
        /// after it is logged.
        /// </summary>
        public async Task CallQSZPKGPOAsync()
        {
            try
            {
                var remoteProc = new RemoteProc { Name = "QSZPKGPO", LibName = "*LIBL" };

                var remoteProcParams = new RPCParameterList();

                message("Package product option.\r\n");

                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, "00001NWLOOKV1R0M0*ALL              ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length });

                var tempParmBuf2 = EBCDICTranscoders.ToBytes(m_sHostPage, $"*YES");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length });

                var tempParmBuf3 = EBCDICTranscoders.ToBytes(m_sHostPage, $"*NO  ");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf3, ParmLen = tempParmBuf3.Length });

                var tempParmBuf4 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf4, ParmLen = tempParmBuf4.Length });

                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Registers license information once for each of the six features, reusing a single
        /// parameter list and changing only the product and feature value between calls.
        /// </summary>
        public async Task CallQLZADDLIAsync(LicIOFormat licIOFormat)
        {
            try
            {
                var remoteProc = new RemoteProc { Name = "QLZADDLI", LibName = "*LIBL" };

                var remoteProcParams = new RPCParameterList();

                message("Add license information.\r\n");

                var tempParmBuf = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M05001");
                var parameter2 = new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf, ParmLen = tempParmBuf.Length };
                remoteProcParams.Add(parameter2);

                var tempParmBuf2 = EBCDICTranscoders.ToBytes(m_sHostPage, "LICP0100");
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf2, ParmLen = tempParmBuf2.Length });

                byte[] licio_size;
                // The struct chosen here and the format name chosen below have to stay in step,
                // LicIO200Format with "LICI0200" and the 100 struct with "LICI0100".
                if (licIOFormat == LicIOFormat.LicIO200)
                {
                    // SizeOfStructure is set to the marshalled size of LicIO200Format, so it
                    // changes whenever fields are added to or resized in that struct.
                    var licio200 = new LicIO200Format
                    {
                        SizeOfStructure = Marshal.SizeOf(typeof(LicIO200Format)),
                        LicIO100 = GetLicIO100Struct(),
                        CountUsageAcrossLogicalPartitions = EBCDICTranscoders.ToBytes(m_sHostPage, "0"),
                    };
                    licio_size = MarshalHelper.RawSerialize(licio200, true);
                }
                else
                {
                    var licio100 = GetLicIO100Struct();
                    licio_size = MarshalHelper.RawSerialize(licio100, true);
                }

                var parameter = new RPCParameter { ParmUsage = 1, ParmVal = licio_size, ParmLen = licio_size.Length };
                remoteProcParams.Add(parameter);

                // The format name is sent after the structure, as the host expects it by position.
                var licidName = licIOFormat == LicIOFormat.LicIO200
                    ? $"LICI0200"
                    : $"LICI0100";
                var tempParmBuf3 = EBCDICTranscoders.ToBytes(m_sHostPage, licidName);
                remoteProcParams.Add(new RPCParameter { ParmUsage = 1, ParmVal = tempParmBuf3, ParmLen = tempParmBuf3.Length });

                var tempParmBuf4 = new byte[16];
                remoteProcParams.Add(new RPCParameter { ParmUsage = 3, ParmVal = tempParmBuf4, ParmLen = tempParmBuf4.Length });

                // The first call registers feature 5001; each later call replaces only parameter2
                // and resends everything else unchanged.
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);

                // Every feature value is 17 characters, so the ParmLen recorded when parameter2
                // was created still matches after each replacement.
                parameter2.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M05004");
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);

                parameter2.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M05005");
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);

                parameter2.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M05010");
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);

                parameter2.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M05006");
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);

                parameter2.ParmVal = EBCDICTranscoders.ToBytes(m_sHostPage, "1NWLOOKV1R0M05011");
                await CallRemoteProcedureAsync(remoteProc, remoteProcParams);
            }
            catch (RpcException)
            {
            }
        }

        /// <summary>
        /// Logs the failure and always rethrows, leaving the public callers to decide whether a
        /// failed call stops anything.
        /// </summary>
        private async Task CallRemoteProcedureAsync(RemoteProc remoteProcedure, RPCParameterList parameters, bool wantMessages = true)
        {
            try
            {
                await m_Rpc.CallRemoteProcedureAsync(remoteProcedure, parameters, wantMessages);
            }
            catch (RpcException e)
            {
                // A nonzero SockError means the call did not complete over the connection, so only
                // the socket error is reported and no host messages are listed.
                if (e.SockError != 0)
                {
                    message("\tUnable to call program '{0}' - '{1}' ({2}).\r\n", remoteProcedure.Name, e.Message, e.SockError);

                    throw;
                }

                // The host did run the program and reported an error; its code and every returned
                // message line are logged before the rethrow.
                message("\tProgram '{0}' returned: {1} ({2}).\r\n", remoteProcedure.Name, e.Message, e.ErrorCode);

                if (e.Messages != null)
                {
                    foreach (var text in e.Messages)
                    {
                        message("\t{0}\r\n", text);
                    }
                }

                // A bare throw rethrows the same exception object, so callers still catch it as
                // RpcException with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Uses the same two-way logging as CallRemoteProcedureAsync. The command text goes into
        /// message() as an argument, not as the format, so any braces inside it are not parsed.
        /// </summary>
        private async Task CallRemoteCommandAsync(string command, bool wantMessages = true)
        {
            try
            {
                await m_Rpc.CallRemoteCommandAsync(command, wantMessages);
            }
            catch (RpcException e)
            {
                if (e.SockError != 0)
                {
                    message("\tUnable to send command '{0}' - '{1}' ({2}).\r\n", command, e.Message, e.SockError);
                    throw;
                }

                message("\tCommand '{0}' returned: {1} ({2}).\r\n", command, e.Message, e.ErrorCode);

                if (e.Messages != null)
                {
                    foreach (string text in e.Messages)
                    {
                        message("\t{0}\r\n", text);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Returns the message texts produced by the command, and the caller has to handle a null
        /// result; on failure it logs in the same way as the other wrappers and rethrows.
        /// </summary>
        private async Task<string[]> CallRemoteCommandMessages(string command)
        {
            try
            {
                return await m_Rpc.CallRemoteCommandMessagesAsync(command);
            }
            catch (RpcException e)
            {
                if (e.SockError != 0)
                {
                    message("\tUnable to send command '{0}' - '{1}' ({2}).\r\n", command, e.Message, e.SockError);
                    throw;
                }

                message("\tCommand '{0}' returned: {1} ({2}).\r\n", command, e.Message, e.ErrorCode);

                if (e.Messages != null)
                {
                    foreach (string text in e.Messages)
                    {
                        message("\t{0}\r\n", text);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Has no catch of its own, so a failed ADDLICKEY reaches the caller. strKey must hold at
        /// least 18 characters, or the Substring calls throw before anything is sent.
        /// </summary>
        public async Task CallAddLicKeyAsync(string pszFeature,
                                             string strKey,
                                             int lMaxUsers,
                                             string strSerial,
                                             string strProcessor,
                                             string strExpiry)
        {
            // Has no line ending, so the feature-specific suffix below completes the same logged
            // line; unknown feature codes get only ".".
            message("Add license key");

            message(string.CompareOrdinal(pszFeature, "5006") == 0 ? " for ilook.\r\n" :
                string.CompareOrdinal(pszFeature, "5005") == 0 ? " for Newlook Liteclient.\r\n" :
                string.CompareOrdinal(pszFeature, "5010") == 0 ? " for Newlook Direct.\r\n" :
                string.CompareOrdinal(pszFeature, "5001") == 0 ? " for Newlook Smartclient.\r\n" :
                string.CompareOrdinal(pszFeature, "5004") == 0 ? " for Newlook Developer.\r\n" :
                string.CompareOrdinal(pszFeature, "5011") == 0 ? " for Openlook.\r\n" :
                ".\r\n");


            var commandText = new StringBuilder();
            commandText.Append("ADDLICKEY LICKEYINP(*PROMPT) PRDID(1NWLOOK) LICTRM(");
            commandText.Append("V1R0  ");
            commandText.Append(") FEATURE(");
            commandText.Append(ClToken(pszFeature));
            commandText.Append(") SERIAL(");
            string serial;
            // Keeps the last seven characters: "ABC123456789" (12 characters) becomes
            // Substring(5), which is "3456789".
            if (strSerial.Length > 7)
            {
                serial = strSerial.Substring(strSerial.Length - 7);
            }
            else
            {
                serial = strSerial;
            }

            commandText.Append(ClToken(serial));
            commandText.Append(") LICKEY(");
            // The 18-character key is split into three 6-character groups separated by spaces,
            // each passed through ClToken.
            commandText.Append(ClToken(strKey.Substring(0, 6)));
            commandText.Append(" ");
            commandText.Append(ClToken(strKey.Substring(6, 6)));
            commandText.Append(" ");
            commandText.Append(ClToken(strKey.Substring(12, 6)));
            commandText.Append(") USGLMT(");
            // -1 is the only value mapped to *NOMAX; any other number, including other negative
            // values, is appended as written.
            if (lMaxUsers == -1)
            {
                commandText.Append("*NOMAX");
            }
            else
            {
                commandText.Append(lMaxUsers);
            }

            commandText.Append(") VNDDTA(");
            // Not passed through ClToken; whatever GetPartitionIDAsync stored, or VENDDATA, is
            // inserted as it stands.
            commandText.Append(m_VenData);
            commandText.Append(")");

            // EXPDATE is left out entirely when the expiry is empty, "*NONE" or "9999999", which
            // are compared before any quotes are trimmed.
            if (!string.IsNullOrEmpty(strExpiry) && string.CompareOrdinal(strExpiry, "*NONE") != 0 && string.CompareOrdinal(strExpiry, "9999999") != 0)
            {
                commandText.Append(" EXPDATE('");
                // Outer single quotes are removed and inner ones doubled so the value stays one
                // quoted CL string: "AB'C" becomes EXPDATE('AB''C').
                commandText.Append(strExpiry.Trim('\'').Replace("'", "''"));
                commandText.Append("')");
            }

            await CallRemoteCommandAsync(commandText.ToString());
        }

        /// <summary>
        /// Keeps letters, digits and '*' and drops everything else, so "AB-12 34" becomes "AB1234";
        /// null comes back as null.
        /// </summary>
        private static string ClToken(string value)
        {
            return value == null ? null : new string(value.Where(c => char.IsLetterOrDigit(c) || c == '*').ToArray());
        }

        private void message(string format, params object[] args)
        {
            // string.Format runs even when no arguments are given, so a literal brace in a format
            // string would throw.
            m_MessageCallback?.Invoke(string.Format(format, args));
        }

        /// <summary>
        /// Builds the base license structure used by both formats, so LICI0100 and LICI0200 calls
        /// send identical LicIO100 contents.
        /// </summary>
        private LicIO100Format GetLicIO100Struct()
        {
            return new LicIO100Format()
            {
                UsageType = EBCDICTranscoders.ToBytes(m_sHostPage, "01"),
                Compliance = EBCDICTranscoders.ToBytes(m_sHostPage, "03"),
                DefaultUsageLimit = 0,
                LicenseTerm = EBCDICTranscoders.ToBytes(m_sHostPage, "2"),
                AllowLicenseToBeReleased = EBCDICTranscoders.ToBytes(m_sHostPage, "0"),
                VendorPassword = EBCDICTranscoders.ToBytes(m_sHostPage, VENDPWD),
                GracePeriod = 0,
                AllowDefaultUsageLimitGracePeriod = EBCDICTranscoders.ToBytes(m_sHostPage, "0"),
            };
        }

        /// <summary>
        /// Pack = 1 leaves no padding: 4 + 8 + 4 + 8 + 4 + 8 + 13 = 49 bytes, which matches Size;
        /// changing any field changes that total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 49)]
        public struct CHGOBJINFO
        {
            /// <summary>
            /// Each ByValArray field has to be filled with exactly SizeConst bytes to fit the fixed
            /// layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] numkey;

            /// <summary>
            /// Each VARLENREC comes directly before the data it describes.
            /// </summary>
            public VARLENREC prdid_rec;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] prdid;

            public VARLENREC prdlodid_rec;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] prdlodid;

            public VARLENREC licprog_rec;

            /// <summary>
            /// 13 bytes, matching the 13-character "1NWLOOKV1R0M0" and the length value 0x0D set in
            /// licprog_rec.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] licprog;
        }

        /* Variable length structure */
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
        public struct VARLENREC
        {
            /// <summary>
            /// Both fields are raw 4-byte values that callers fill as big-endian bytes, for 8 bytes
            /// in total with no padding.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] key;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] length;
        }
    }
}
