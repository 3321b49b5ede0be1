/*
 * Holds the host name, control port, timeout and credentials for one TCP connection, opens it
 * through a caller-supplied client factory, and wraps the open client in CTCSocket objects.
 * connectDRDA reads m_controlPort and m_timeout, so setControlPort and setRecvTimeout take effect
 * only when called before it.
 */
using ixrinia.Communications;
using ixrinia.Utilities;
using System;
using System.Net.Security;
using System.Threading;

namespace as400recio
{
    public class TcpRpc : IDisposable
    {
        private readonly CreateTcpClientDelegate m_CreateTcpClientCallback;
        private ITcpClient m_Client;
        private uint m_hostCCSID = 0;
        private int m_hostVersion = 0;
        private CTCSocket m_ctcSocket;
        private int m_controlPort = 0;
        private int m_LastError = 0;
        private string m_szHostName = string.Empty;
        private string m_szUserID = string.Empty;
        private string m_szPassword = string.Empty;
        private int m_timeout = 0;
        private string m_hostNLV = string.Empty;

        public TcpRpc(string szSystem, CreateTcpClientDelegate createTcpClientCallback)
        {
            m_szHostName = szSystem;
            m_CreateTcpClientCallback = createTcpClientCallback;
            // Milliseconds: 60 * 1000 is 60 seconds, and this value is also the connect timeout.
            m_timeout = 60 * 1000;
        }

        public virtual void Dispose()
        {
        }

        public void connectDRDA(bool IsSecure)
        {
            // Returns early while a client is connected, so repeated calls never open a second
            // connection.
            if (IsConnected())
            {
                return;
            }

            m_Client = m_CreateTcpClientCallback();
            m_Client.NoDelay = true;

            // The certificate callback accepts the server certificate only when SslPolicyErrors is
            // None.
            NullDispatcher.Instance.Run(() => m_Client.ConnectAsync(m_szHostName, m_controlPort, IsSecure, TimeSpan.FromMilliseconds(m_timeout), default, (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None, CancellationToken.None), CancellationToken.None);
        }

        public bool IsConnected()
        {
            return m_Client?.Connected ?? false;
        }

        public void disconnect()
        {
            // m_Client must be non-null here, so disconnect belongs after a connectDRDA.
            m_Client.Close();
            m_Client = null;
            m_ctcSocket = null;
        }

        public void setUserId(CString userID)
        {
            m_szUserID = userID.c_str();
        }

        public void setPassword(CString password)
        {
            m_szPassword = password.c_str();
        }

        public void setControlPort(int nPort)
        {
            m_controlPort = nPort;
        }

        public int getControlPort()
        {
            return m_controlPort;
        }

        public int getLastError()
        {
            return m_LastError;
        }

        public void setRecvTimeout(int timeout)
        {
            m_timeout = timeout;
        }

        public uint getHostCCSID()
        {
            return m_hostCCSID;
        }

        public CString getHostNLV()
        {
            return new CString(m_hostNLV);
        }

        public int getHostVersion()
        {
            return m_hostVersion;
        }

        public CTCSocket getSocket()
        {
            // Each call while connected builds a new CTCSocket; otherwise the last one built is
            // returned, or null before any connect or after disconnect.
            if (IsConnected())
            {
                m_ctcSocket = new CTCSocket(m_Client);
            }
            return m_ctcSocket;
        }
    }
}
