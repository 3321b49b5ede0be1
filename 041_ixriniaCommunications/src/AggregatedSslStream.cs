using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;

using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

using ixrinia.Communications.Helpers;

namespace ixrinia.Communications
{
    /// <summary>
    /// This class is a network stream class that handles the various states introduced by the SSL
    /// handshake.  This includes the need to perform multiple reads on a simple send, necessity to ignore
    /// send and receive alert messages and errant FIN messages sometimes introduced by mainframes.
    /// </summary>
    public class AggregatedSslStream : Stream
    {
        private NetworkStream m_InnerStream;
        private ILogger m_Logger;
        private byte[] m_HeaderBuffer;
        private int m_HeaderLength;
        private byte[] m_Payload;
        private int m_PayloadLength;

        /// <summary>
        /// Record content types and alert levels as they appear in the first header byte and first
        /// payload byte.
        /// </summary>
        private const int Alert = 21;
        private const int Handshake = 22;
        private const int Warning = 1;
        private const int Fatal = 2;

        private const int CloseNotify = 0;
        private const int UnexpectedMessage = 10;
        private const int BadRecordMac = 20;
        private const int RecordOverflow = 22;
        private const int DecompressionFailure = 30;
        private const int HandshakeFailure = 40;
        private const int NoCertificate = 41;
        private const int BadCertificate = 42;
        private const int UnsupportedCertificate = 43;
        private const int CertificateRevoked = 44;
        private const int CertificateExpired = 45;
        private const int CertificateUnknown = 46;
        private const int IllegalParameter = 47;
        private const int UnknownCA = 48;
        private const int AccessDenied = 49;
        private const int DecodeError = 50;
        private const int DecryptError = 51;
        private const int ExportRestrictionRESERVED = 60;
        private const int ProtocolVersion = 70;
        private const int InsufficientSecurity = 71;
        private const int InternalError = 80;
        private const int InappropriateFallback = 86;
        private const int UserCanceled = 90;
        private const int NoRenegotiationRESERVED = 100;
        private const int MissingExtension = 109;
        private const int UnsupportedExtension = 110;
        private const int CertificateUnobtainableRESERVED = 111;
        private const int UnrecognizedName = 112;
        private const int BadCertificateStatusResponse = 113;
        private const int BadCertificateHashValueRESERVED = 114;
        private const int UnknownPSKIdentity = 115;
        private const int CertificateRequired = 116;
        private const int NoApplicationProtocol = 120;

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregatedSslStream"/> class.
        /// </summary>
        /// <param name="innerStream">The inner stream.</param>
        /// <param name="logger">The logger.</param>
        public AggregatedSslStream(NetworkStream innerStream, ILogger logger)
        {
            m_InnerStream = innerStream;
            this.m_Logger = logger;
            this.m_ProcessingHandshake = true;
            ClearBuffers();
        }

        private bool m_ProcessingHandshake;

        /// <summary>
        /// Processes the handshake.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="bytesRead">The bytes read.</param>
        public void ProcessHandshake(byte[] buffer, int offset, int bytesRead)
        {
            m_Logger.Trace("SSL ProcessHandshake starts");
            int end = offset + bytesRead;
            // The 5-byte record header may span several reads; it is filled first and offset is
            // advanced past the bytes it took.
            if (m_Payload == null && HaveHeaderBufferFull(buffer, ref offset, bytesRead))
            {
                // Bytes 3 and 4 of the header are the big-endian record length; for example 0x01
                // 0x2C gives 300.
                int payloadLength = m_HeaderBuffer[3] << 8;
                payloadLength |= 0xFF & m_HeaderBuffer[4];
                m_Logger.Trace($@"SSL ProcessHandshake. Payload length: {payloadLength}");

                m_Payload = new byte[payloadLength];
                m_PayloadLength = 0;
            }

            if (m_Payload != null)
            {
                // Only the bytes left after the header part of this read go to the payload.
                if (HavePayload(buffer, offset, end - offset))
                {
                    m_Logger.Trace($@"SSL Check payload. Alert: {m_HeaderBuffer[0] == Alert} ,handshake: {m_HeaderBuffer[0] == Handshake}");
                    CheckPayloadForErrors();
                    // Handshake watching stops after the first full record, whatever its type;
                    // later records are not inspected.
                    ClearBuffers();

                    m_ProcessingHandshake = false;
                    m_Logger.Trace("SSL Handshake complete.");
                }
            }
        }

        /// <summary>
        /// Haves the header buffer full.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public bool HaveHeaderBufferFull(byte[] buffer, ref int offset, int count)
        {
            int end = offset + count;
            // Stops at the header size so bytes beyond it stay for the payload; offset is passed
            // by reference so the caller sees how far it got.
            while (offset < end && m_HeaderLength < m_HeaderBuffer.Length)
            {
                m_HeaderBuffer[m_HeaderLength++] = buffer[offset];
                offset++;
            }
            return m_HeaderLength == m_HeaderBuffer.Length;
        }

        /// <summary>
        /// Haves the payload.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public bool HavePayload(byte[] buffer, int offset, int count)
        {
            int end = offset + count;
            // Copying stops when the payload is full, so bytes from a following record in the same
            // read are ignored.
            for (int i = offset; i < end && m_PayloadLength < m_Payload.Length; ++i)
            {
                m_Payload[m_PayloadLength++] = buffer[i];
            }
            return m_PayloadLength == m_Payload.Length;
        }

        /// <summary>
        /// Clears the header buffer and payload array.
        /// </summary>
        public void ClearBuffers()
        {
            // A fresh 5-byte header and a null payload mark the state of waiting for a new record
            // header.
            m_HeaderBuffer = new byte[5];
            m_HeaderLength = 0;

            m_Payload = null;
            m_PayloadLength = 0;
        }

        /// <summary>
        /// Decodes the alert description.
        /// </summary>
        /// <param name="alert">The alert.</param>
        /// <returns></returns>
        public string DecodeAlertDescription(int alert)
        {
            // The description is taken from the second payload byte, not from the parameter.
            int alertDesc = m_Payload[1];

            switch (alertDesc)
            {
                case CloseNotify: return "SSL: Connection closed.";
                case UnexpectedMessage: return "SSL: Unexpected message.";
                case BadRecordMac: return "SSL: Bad record.";
                case RecordOverflow: return "SSL: Record Overflow.";
                case DecompressionFailure: return "SSL: Decompression failure.";
                case HandshakeFailure: return "SSL: Handshake failure. Unable to negotiate an acceptable set of security parameters given the options available.";
                case NoCertificate: return "SSL: No certificate.";
                case BadCertificate: return "SSL: Bad certificate.";
                case UnsupportedCertificate: return "SSL: Unsupported certificate.";
                case CertificateRevoked: return "SSL: Certificate revoked.";
                case CertificateExpired: return "SSL: Certificate expired.";
                case CertificateUnknown: return "SSL: Certificate unknown.";
                case IllegalParameter: return "SSL: Illegal parameter.";
                case UnknownCA: return "SSL: Unknown Certificate Authority.";
                case AccessDenied: return "SSL: Access Denied.";
                case DecodeError: return "SSL: Illegal parameter.";
                case DecryptError: return "SSL: Decrypt Error.";
                case ExportRestrictionRESERVED: return "SSL: Export Restriction.";
                case ProtocolVersion: return "SSL: Protocol Version.";
                case InsufficientSecurity: return "SSL: Insufficient Security.";
                case InternalError: return "SSL: Internal Error.";
                case InappropriateFallback: return "SSL: Inappropriate Fallback.";
                case UserCanceled: return "SSL: User Canceled.";
                case NoRenegotiationRESERVED: return "SSL: No Renegotiation.";
                case MissingExtension: return "SSL: Missing Extension.";
                case UnsupportedExtension: return "SSL: Unsupported Extension.";
                case CertificateUnobtainableRESERVED: return "SSL: Certificate Unobtainable.";
                case UnrecognizedName: return "SSL: Unrecognized Name.";
                case BadCertificateStatusResponse: return "SSL: Bad Certificate Status Response.";
                case BadCertificateHashValueRESERVED: return "SSL: Bad Certificate Hash Value.";
                case UnknownPSKIdentity: return "SSL: Unknown PSK (Pre-Shared Key) Identity.";
                case CertificateRequired: return "SSL: Certificate Required.";
                case NoApplicationProtocol: return "SSL: No Application Protocol.";

                default: return $@"SSL: Unknown error - '{alertDesc}'";
            }
        }

        /// <summary>
        /// Checks the payload for errors.
        /// </summary>
        /// <exception cref="NewlookRuntimeException"></exception>
        public void CheckPayloadForErrors()
        {
            // Only alert records with at least level and description bytes are checked; a fatal
            // level throws and any other level is only logged.
            if (m_HeaderBuffer[0] == Alert && m_Payload != null && m_Payload.Length >= 2)
            {
                if (m_Payload[0] == Fatal)
                {
                    string error = DecodeAlertDescription(m_Payload[1]);
                    m_Logger.Trace($@"Fatal: {error}");

                    throw new NewlookRuntimeException(error);
                }

                m_Logger.Trace(DecodeAlertDescription(m_Payload[1]));
            }
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written
        /// to the underlying device.
        /// </summary>
        public override void Flush()
        {
            m_InnerStream.Flush();
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the *origin* parameter.</param>
        /// <param name="origin">A value of type <see cref="SeekOrigin" /> indicating the reference point used
        /// to obtain the new position.</param>
        /// <returns>The new position within the current stream.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_InnerStream.Seek(offset, origin);
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            m_InnerStream.SetLength(value);
        }

        /// <summary>
        /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the
        /// position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte
        /// array with the values between <paramref name="offset" /> and (<paramref name="offset" />
        /// + <paramref name="count" /> - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin storing
        /// the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes
        /// requested if that many bytes are not currently available, or zero (0) if the end of the stream has been
        /// reached.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = m_InnerStream.Read(buffer, offset, count);

            // The copy is made only when trace logging is on, so the hex dump costs nothing
            // otherwise.
            if (m_Logger.IsEnabled(LogLevel.Trace))
            {
                var extractedBytes = new byte[bytesRead];
                Array.Copy(buffer, offset, extractedBytes, 0, bytesRead);
                m_Logger.TraceSslDebugHex(extractedBytes, bytesRead, false);
            }

            m_Logger.Trace($@"SSL Processing Handshake: {m_ProcessingHandshake}");
            if (m_ProcessingHandshake)
            {
                // Handshake inspection runs on the caller's buffer after the read and may throw on
                // a fatal alert, losing the bytes just read.
                ProcessHandshake(buffer, offset, bytesRead);
            }

            return bytesRead;
        }

        /// <summary>
        /// Reads the asynchronous.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            int bytesRead = await m_InnerStream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);

            if (m_Logger.IsEnabled(LogLevel.Trace))
            {
                var extractedBytes = new byte[bytesRead];
                Array.Copy(buffer, offset, extractedBytes, 0, bytesRead);
                m_Logger.TraceSslDebugHex(extractedBytes, bytesRead, false);
            }

            m_Logger.Trace($@"SSL Processing Handshake (async): {m_ProcessingHandshake}");
            if (m_ProcessingHandshake)
            {
                ProcessHandshake(buffer, offset, bytesRead);
            }

            return bytesRead;
        }

        /// <summary>
        /// Begins an asynchronous read operation. (Consider using <see cref="M:System.IO.Stream.ReadAsync(System.Byte[],System.Int32,System.Int32)" /> instead; see the Remarks section.)
        /// </summary>
        /// <param name="buffer">The byte array to read the data into.</param>
        /// <param name="offset">The byte offset in <paramref name="buffer" /> at which to begin writing data read from the stream.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the read is complete.</param>
        /// <param name="state">A user-provided object that distinguishes this particular asynchronous read request from other requests.</param>
        /// <returns>
        /// An <see cref="T:System.IAsyncResult" /> that represents the asynchronous read, which could still be pending.
        /// </returns>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // The APM pair wraps ReadAsync, so begin/end reads get the same handshake inspection.
            return ApmToTapHelper.ToBegin(ReadAsync(buffer, offset, count), callback, state);
        }

        /// <summary>
        /// Waits for the pending asynchronous read to complete. (Consider using <see cref="M:System.IO.Stream.ReadAsync(System.Byte[],System.Int32,System.Int32)" /> instead; see the Remarks section.)
        /// </summary>
        /// <param name="asyncResult">The reference to the pending asynchronous request to finish.</param>
        /// <returns>
        /// The number of bytes read from the stream, between zero (0) and the number of bytes you requested. Streams return
        /// zero (0) only at the end of the stream, otherwise, they should block until at least one byte is available.
        /// </returns>
        public override int EndRead(IAsyncResult asyncResult)
        {
            return ApmToTapHelper.ToEnd<int>(asyncResult);
        }

        /// <summary>
        /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position
        /// within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies *count* bytes from *buffer* to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in *buffer* at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_Logger.IsEnabled(LogLevel.Trace))
            {
                var outputLength = count;
                var outputBuffer = buffer;
                // Only the bytes in range are logged, not the whole caller buffer.
                outputBuffer = new byte[count];
                Array.Copy(buffer, offset, outputBuffer, 0, count);
                m_Logger.TraceSslDebugHex(outputBuffer, outputLength, true);
            }

            m_InnerStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        /// <returns>true if the stream supports reading; otherwise, false.</returns>
        public override bool CanRead
        {
            get
            {
                return m_InnerStream.CanRead;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        /// <returns>true if the stream supports seeking; otherwise, false.</returns>
        public override bool CanSeek
        {
            get
            {
                return m_InnerStream.CanSeek;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        /// <returns>true if the stream supports writing; otherwise, false.</returns>
        public override bool CanWrite
        {
            get
            {
                return m_InnerStream.CanWrite;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        /// <returns>A long value representing the length of the stream in bytes.</returns>
        /// <exception cref="T:System.NotSupportedException">
        /// A class derived from Stream does not support seeking.
        /// </exception><exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override long Length
        {
            get
            {
                return m_InnerStream.Length;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        /// <returns>The current position in the stream.</returns>
        /// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="T:System.NotSupportedException">The stream does not support seeking.</exception>
        /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
        public override long Position
        {
            get
            {
                return m_InnerStream.Position;
            }
            set
            {
                m_InnerStream.Position = value;
            }
        }
    }
}
