using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Linq;
using System.Net.Sockets;

namespace ixrinia.Communications
{
    /// <summary>
    /// Represents the exception that is thrown when there is an issue with RPC communications.
    /// </summary>
    [Serializable]
    public class RpcException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        /// <summary>
        /// Zero means no socket error was captured; only the inner-exception constructor can set a
        /// nonzero value.
        /// </summary>
        private readonly int m_SockError;
        /// <summary>
        /// Stays null unless the messages constructor is used.
        /// </summary>
        private readonly string[] m_Messages;

        /// <summary>
        /// The native socket error.
        /// </summary>
        public int SockError
        {
            get { return m_SockError; }
        }

        /// <summary>
        /// The various messages included in the exception.
        /// </summary>
        public string[] Messages
        {
            get { return m_Messages; }
        }

        /// <summary>
        /// Initializes a new <see cref="RpcException"/>.
        /// </summary>
        /// <param name="runtimeError">The <see cref="RuntimeErrors"/> that represents error that occured.</param>
        public RpcException(RuntimeErrors runtimeError) : base(runtimeError)
        {
            m_SockError = 0;
        }

        /// <summary>
        /// Initializes a new <see cref="RpcException"/>.
        /// </summary>
        /// <param name="runtimeError">The <see cref="RuntimeErrors"/> that represents error that occured.</param>
        /// <param name="messages">Included diagnostic messages.</param>
        public RpcException(RuntimeErrors runtimeError, params string[] messages) : base(runtimeError, messages.FirstOrDefault() ?? string.Empty)
        {
            // The base message is the first supplied message, or an empty string when none are
            // given; a null array throws before this runs.
            m_SockError = 0;
            m_Messages = messages;
        }

        /// <summary>
        /// Initializes a new <see cref="RpcException"/>.
        /// </summary>
        /// <param name="runtimeError">The <see cref="RuntimeErrors" /> that represents error that occured.</param>
        /// <param name="innerException">The <see cref="Exception"/> from which originated.</param>
        public RpcException(RuntimeErrors runtimeError, Exception innerException) : base(runtimeError, innerException)
        {
            m_SockError = 0;

            // Only a direct SocketException inner exception supplies the code; a socket error
            // wrapped deeper is not unwrapped and leaves zero.
            if (innerException is SocketException socketException)
            {
                m_SockError = socketException.ErrorCode;
            }
        }
    }
}
