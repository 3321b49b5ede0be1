/*
 * Installs licenses on an IBM i host. Per-product counts, keys and expiry strings, plus the host
 * serial number and processor, are set as properties. ApplyLicensesAsync then connects through an
 * Rpc, runs a fixed chain of host commands and adds one license key for each product whose
 * condition holds. Every status line goes through Message to the IProgress given to the
 * constructor, including the troubleshooting text ConnectAsync writes when the connection fails.
 * Properties are read only while keys are added, so they must be set before ApplyLicensesAsync
 * runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.License
{
    public class HostLicenseConfigurator
    {
        private const string ZeroDistributorKey = "000000000000000000";

        /// <summary>
        /// Receives every formatted status line; ApplyLicensesAsync reports through it before
        /// connecting.
        /// </summary>
        private readonly IProgress<string> m_Progress;

        public HostLicenseConfigurator(IProgress<string> progress)
        {
            m_Progress = progress;

            // Unless the caller overrides them, these values are passed as the serial and
            // processor arguments of every key added.
            HostSerialNo = "*LOCAL";
            HostProcessor = "*ANY";

            LiteclientCount = 0;
            LiteclientKey = ZeroDistributorKey;
            LiteclientExpiry = "";

            SmartClientCount = 0;
            SmartClientKey = ZeroDistributorKey;
            SmartClientExpiry = "";

            SoarchitectCount = 0;
            SoarchitectKey = ZeroDistributorKey;
            SoarchitectExpiry = "";

            LookdirectCount = 0;
            LookdirectKey = ZeroDistributorKey;
            LookdirectExpiry = "";

            IlookCount = 0;
            IlookKey = ZeroDistributorKey;
            IlookExpiry = "";

            OpenLookCount = 0;
            OpenLookKey = ZeroDistributorKey;
            OpenLookExpiry = "";
        }

        public string HostSerialNo { get; set; }

        public string HostProcessor { get; set; }

        //Liteclient
        public int LiteclientCount { get; set; }
        public string LiteclientKey { get; set; }
        public string LiteclientExpiry { get; set; }

        //Smartclient
        public int SmartClientCount { get; set; }
        public string SmartClientKey { get; set; }
        public string SmartClientExpiry { get; set; }

        //Soarchitect/Lookdesign
        public int SoarchitectCount { get; set; }
        public string SoarchitectKey { get; set; }
        public string SoarchitectExpiry { get; set; }

        //Lookdirect
        public int LookdirectCount { get; set; }
        public string LookdirectKey { get; set; }
        public string LookdirectExpiry { get; set; }

        //Ilook
        public int IlookCount { get; set; }
        public string IlookKey { get; set; }
        public string IlookExpiry { get; set; }

        //openlook
        public int OpenLookCount { get; set; }
        public string OpenLookKey { get; set; }
        public string OpenLookExpiry { get; set; }

        public async Task ApplyLicensesAsync(Connection connection)
        {
            Message("Initializing TCP/IP.\r\n");

            // The Rpc is disposed when this block exits, even when a command throws. An exception
            // skips the final "Finished." message and reaches the caller.
            using (var rpc = new Rpc(() => new TelnetTcpClient(NullLoggerFactory.Instance)))
            {
                await ConnectAsync(rpc, connection);

                // The connection's host code page is narrowed to short for the command helper,
                // which also reports through Message.
                var hostLicenseCommands = new HostLicenseRpcCommands(rpc, (short)connection.HostCodePage, Message);

                // The feature flag is read twice: once here to fetch the partition ID first, and
                // again to choose LicIO3 over LicIO0 for the add call below.
                if (Features.UseHostPerPartitionLicensing.IsEnabled)
                    await hostLicenseCommands.GetPartitionIDAsync();

                // These calls run one after another in this order, each awaited before the next,
                // and all of them before any key is added.
                await hostLicenseCommands.CallCrtLibAsync();
                await hostLicenseCommands.CallDltMsgFAsync();
                await hostLicenseCommands.CallCrtMsgFAsync();
                await hostLicenseCommands.CallAddMsgDAsync();
                await hostLicenseCommands.CallQSZDLTPDAsync();
                await hostLicenseCommands.CallQSZCRTPDAsync();
                await hostLicenseCommands.CallQSZDLTPLAsync();
                await hostLicenseCommands.CallQSZCRTPLAsync();
                await hostLicenseCommands.CallQLICOBJDAsync();
                await hostLicenseCommands.CallQSZPKGPOAsync();
                await hostLicenseCommands.CallQLZADDLIAsync(Features.UseHostPerPartitionLicensing.IsEnabled ? LicIOFormat.LicIO3 : LicIOFormat.LicIO0);

                // Ilook, Liteclient and Soarchitect keys are added only when their count is above
                // zero, whatever the key holds.
                if (IlookCount > 0)
                {
                    await hostLicenseCommands.CallAddLicKeyAsync("5006",
                        IlookKey, IlookCount, HostSerialNo, HostProcessor, IlookExpiry);
                }


                if (LiteclientCount > 0)
                {
                    await hostLicenseCommands.CallAddLicKeyAsync("5005",
                        LiteclientKey, LiteclientCount, HostSerialNo, HostProcessor, LiteclientExpiry);
                }

                // if key is not empty and not all zeros then add
                if (!string.IsNullOrEmpty(SmartClientKey) && SmartClientKey.Any(ch => ch != '0'))
                {
                    // SmartClient, Lookdirect and OpenLook are gated on the key instead of the
                    // count. A key such as "0001" is sent even when its count is zero.
                    await hostLicenseCommands.CallAddLicKeyAsync("5001",
                        SmartClientKey, SmartClientCount, HostSerialNo, HostProcessor, SmartClientExpiry);
                }

                if (SoarchitectCount > 0)
                {
                    await hostLicenseCommands.CallAddLicKeyAsync("5004",
                        SoarchitectKey, SoarchitectCount, HostSerialNo, HostProcessor, SoarchitectExpiry);
                }

                // if key is not empty and not all zeros then add
                if (!string.IsNullOrEmpty(LookdirectKey) && LookdirectKey.Any(ch => ch != '0'))
                {
                    await hostLicenseCommands.CallAddLicKeyAsync("5010",
                        LookdirectKey, LookdirectCount, HostSerialNo, HostProcessor, LookdirectExpiry);
                }

                // if key is not empty and not all zeros then add
                if (!string.IsNullOrEmpty(OpenLookKey) && OpenLookKey.Any(ch => ch != '0'))
                {
                    await hostLicenseCommands.CallAddLicKeyAsync("5011",
                        OpenLookKey, OpenLookCount, HostSerialNo, HostProcessor, OpenLookExpiry);
                }
            }
            Message("Finished.\r\n");
        }

        private async Task ConnectAsync(IRpc rpc, Connection connection)
        {
            // Failures are reported and then rethrown, so a failed connection stops
            // ApplyLicensesAsync before any host command runs.
            try
            {
                await rpc.ConnectAsync(connection); // open the port
                Message("Connected as '{0}'.\r\n", connection.Username);
            }
            catch (RpcException ex)
            {
                Message(ex.Message);
                // A refused connection gets the Remote Command Server guidance. Any other non-zero
                // socket error is shown as its number, then its SocketError name. A zero code adds
                // nothing here.
                if (ex.SockError == (int)System.Net.Sockets.SocketError.ConnectionRefused)
                {
                    Message("\r\n");
                    Message("The connection has been refused by IBM i. This\r\n");
                    Message("usually means that the TCP/IP Remote Command Server\r\n");
                    Message("has not been started or the port specified is incorrect.\r\n");
                    Message("\r\n");
                    Message("Ensure the Remote Command Server is started by issuing\r\n");
                    Message("the command:\r\n");
                    Message("    STRHOSTSVR *RMTCMD\r\n");
                    Message("\r\n");
                    Message("Check the port the Remote Command Server is using by\r\n");
                    Message("issuing the command:\r\n");
                    Message("    WRKTCPSTS OPTION(*CNN)\r\n");
                    Message("and then press F14 to display the port for as-rmtcmd.\r\n");
                    Message("\r\n");
                }
                else if (ex.SockError != 0)
                {
                    Message("Unable to connect - ({0}).\r\n", ex.SockError);
                    Message("        {0}.\r\n", (System.Net.Sockets.SocketError)ex.SockError);
                }

                // Host messages carried by the exception are reported after the socket text, one
                // per call, with no line break added.
                if (ex.Messages != null)
                {
                    foreach (string err in ex.Messages)
                    {
                        Message(err);
                    }
                }

                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
            catch (Exception ex)
            {
                // Failures that are not RpcException get one line with their message before being
                // rethrown unchanged.
                Message("Exception: " + ex.Message + "\r\n");
                throw;
            }
        }

        private void Message(string format, params object[] args)
        {
            // Arguments are applied with string.Format before reporting; callers that pass only
            // text, such as exception messages, supply it as the format string itself.
            m_Progress.Report(string.Format(format, args));
        }
    }
}
