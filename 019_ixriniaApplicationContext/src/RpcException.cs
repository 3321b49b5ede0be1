/*
 * Carries an RPC failure code along with optional text and, when the cause was a socket error,
 * that socket's error code.
 */
using System.Linq;
using System.Net.Sockets;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    [System.Serializable]
    public class RpcException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        readonly int m_SockError;
        private readonly string[] m_Messages;
        
        public int SockError
        {
            get { return m_SockError; }
        }
        
        public string[] Messages
        {
            get { return m_Messages;}
        }
        
        public RpcException(RuntimeErrors runtimeError)
            : base(runtimeError)
        {
            m_SockError = 0;
        }
        
        /// <summary>
        /// Only the first message, or an empty string if there is none, goes to the base exception.
        /// The full array is kept in Messages, which the other constructors leave null.
        /// </summary>
        public RpcException(RuntimeErrors runtimeError, params string[] messages) 
            : base(runtimeError, new[] {messages.FirstOrDefault() ?? string.Empty})
        {
            m_SockError = 0;
            m_Messages = messages;
        }
        
        public RpcException(RuntimeErrors runtimeError, System.Exception innerException)
            : base(runtimeError, innerException, new string[0])
        {
            m_SockError = 0;
            // SockError stays 0 unless the inner exception is a SocketException, in which case its
            // ErrorCode is copied.
            if (typeof(SocketException).IsInstanceOfType(innerException))
            {
                SocketException sockexcp = (SocketException) innerException;
                m_SockError = sockexcp.ErrorCode;
            }
        }
    }
}
