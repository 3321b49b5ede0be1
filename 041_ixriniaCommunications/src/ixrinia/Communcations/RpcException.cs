using System;
using System.Linq;
using System.Net.Sockets;

using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Communcations
{
    [Serializable]
    public class RpcException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        public RpcException(RuntimeErrors runtimeError)
            : base(runtimeError)
        {
        }

        public int SockError
        {
            get
            {
                return m_SockError;
            }
        }

        private int m_SockError;

        /// <summary>
        /// Gets the messages.
        /// </summary>
        public string[] Messages
        {
            get
            {
                return m_Messages;
            }
        }
        private string[] m_Messages;

        /// <summary>
        /// Initializes a new instance of the <see cref="RpcException"/> class.
        /// </summary>
        /// <param name="runtimeError">The runtime error.</param>
        /// <param name="messages">An array of messages to associate with this error.</param>
        public RpcException(RuntimeErrors runtimeError, params string[] messages)
            : base(runtimeError, messages.FirstOrDefault() ?? string.Empty)
        {
            this.m_SockError = 0;
            this.m_Messages = messages;
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="runtimeError">The runtime error.</param>
        /// <param name="innerException">The inner exception.</param>
        public RpcException(RuntimeErrors runtimeError, Exception innerException)
            : base(runtimeError, innerException)
        {
            m_SockError = 0;

            // Only a SocketException yields a socket code; any other inner exception leaves
            // SockError at zero.
            if (innerException is SocketException)
            {
                var socketException = (SocketException)innerException;
                m_SockError = socketException.ErrorCode;
            }
        }
    }
}
