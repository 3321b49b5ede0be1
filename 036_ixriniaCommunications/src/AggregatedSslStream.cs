/*
 * Wraps a NetworkStream so reads and writes pass straight through, with a hex dump of the bytes
 * when debug logging is on, while reads also watch the first incoming TLS record. Until that
 * record is complete, each Read or ReadAsync feeds its bytes to ProcessHandshake. ProcessHandshake
 * gathers the 5-byte record header across as many reads as it takes, takes the payload length from
 * header bytes 3 and 4, then gathers that many payload bytes. A complete alert record is checked
 * for its level, and a fatal level throws out of the read. Once the first record is complete, the
 * buffers are reset and later reads are only logged and returned.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using ixrinia.Communications.Helpers;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public static class SslTrace
    {
        /// <summary>
        /// Tags the dump with "SSL"; the callers here pass send as true for outgoing bytes and
        /// false for incoming ones.
        /// </summary>
        public static void SslDebugHex(this ILogger logger, byte[] buffer, int length, bool send)
        {
            logger.DebugHex("SSL", buffer, length, send);
        }
    }

    public class AggregatedSslStream : System.IO.Stream
    {
        private readonly NetworkStream m_InnerStream;
        private readonly ILogger m_Logger;

        /// <summary>
        /// Header bytes gathered so far, with m_HeaderLength counting how many of the 5 slots are
        /// filled, so a partial header carries over from one read to the next.
        /// </summary>
        private byte[] m_HeaderBuffer;
        private int m_HeaderLength;
        /// <summary>
        /// Stays null until the whole header is in; once it is non-null, ProcessHandshake skips the
        /// header step and keeps filling the payload.
        /// </summary>
        private byte[] m_Payload;
        private int m_PayloadLength;

        /// <summary>
        /// Starts true and is cleared only after the first record completes; a fatal alert throws
        /// before that point, so the flag stays set.
        /// </summary>
        private bool m_ProcessingHandshake;

        public AggregatedSslStream(NetworkStream innerStream, ILogger logger)
        {
            m_InnerStream = innerStream;
            m_Logger = logger;
            m_ProcessingHandshake = true;

            // Allocates the 5-byte header buffer that ProcessHandshake needs before the first read
            // arrives.
            ClearBuffers();
        }

        #region Handshake
        /// <summary>
        /// Consumes one read's bytes, from offset to offset + bytesRead. Header bytes are taken
        /// first and move offset forward, so the payload step sees only what is left. Example: a
        /// 3-byte read fills 3 header slots and stops; a following 40-byte read gives 2 more header
        /// bytes, leaving 38 for the payload. Bytes past the end of the record in the same read are
        /// not looked at.
        /// </summary>
        public void ProcessHandshake(byte[] buffer, int offset, int bytesRead)
        {
            m_Logger.Info("SSL ProcessHandshake starts");
            // HaveHeaderBufferFull advances offset by ref, so the starting point is kept to work
            // out how many bytes remain for the payload.
            int bufferStart = offset;

            // First need to copy header from stream. If we have that then we can read the payload.

            if (m_Payload == null && HaveHeaderBufferFull(buffer, ref offset, bytesRead))
            {
                // The record length is big-endian in header bytes 3 and 4; for example 0x01 and
                // 0x02 give 0x0102 = 258 payload bytes.
                int payloadLength = m_HeaderBuffer[3] << 8;
                payloadLength = payloadLength | m_HeaderBuffer[4];

                m_Logger.Info("SSL ProcessHandshake. Payload length: " + payloadLength);

                m_Payload = new byte[payloadLength];
                m_PayloadLength = 0;
            }

            if (m_Payload != null)
            {
                // Can read the payload from stream


                // We don't want to read anything but the payload bytes!
                int remaining = bufferStart + bytesRead - offset;
                {
                    // A zero-length payload counts as complete at once, even with no bytes left in
                    // this read; otherwise HavePayload runs only when there is something to copy.
                    if (m_Payload.Length == 0 || (remaining > 0 && HavePayload(buffer, offset, remaining)))
                    {
                        m_Logger.Info("SSL Check payload. Alert: " + (m_HeaderBuffer[0] == 21) + " ,handshake: " + (m_HeaderBuffer[0] == Handshake));

                        // May throw on a fatal alert, in which case the lines below do not run and
                        // the buffers stay filled.
                        CheckPayloadForErrors();

                        ClearBuffers();

                        m_ProcessingHandshake = false;

                        m_Logger.Info("SSL Handshake complete.");
                    }
                }
            }
        }

        /// <summary>
        /// Copies bytes one at a time until the 5 header slots are full and advances offset by ref
        /// for each one, so the caller knows where the payload starts. Returns false when the read
        /// ends first and keeps the partial header for the next call; bytes after the fifth stay in
        /// the caller's buffer.
        /// </summary>
        public bool HaveHeaderBufferFull(byte[] buffer, ref int offset, int count)
        {
            int end = offset + count;
            for (int i = offset; i < end; i++)
            {
                m_HeaderBuffer[m_HeaderLength] = buffer[i];
                m_HeaderLength++;
                offset++;
                // Need first 5 bytes.
                if (m_HeaderLength == m_HeaderBuffer.Length)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends up to count bytes, stopping at the payload's allocated length, and reports
        /// whether it is now full; while the header is still incomplete it returns false.
        /// </summary>
        public bool HavePayload(byte[] buffer, int offset, int count)
        {
            if (m_Payload == null)
            {
                return false;
            }

            for (int i = offset; i < (offset + count) && m_PayloadLength < m_Payload.Length; i++)
            {

                m_Payload[m_PayloadLength] = buffer[i];
                m_PayloadLength++;
            }

            return m_PayloadLength == m_Payload.Length;
        }

        public void ClearBuffers()
        {
            m_HeaderBuffer = new byte[5];
            m_HeaderLength = 0;

            m_Payload = null;
            m_PayloadLength = 0;
        }

        // http://tools.ietf.org/html/rfc5246#section-7.2
        private const int Alert = 21;
        private const int Handshake = 22;

        /// <summary>
        /// Alert levels, found in payload byte 0.
        /// </summary>
        private const int Warning = 1;
        private const int Fatal = 2;

        /// <summary>
        /// Alert description codes, found in payload byte 1.
        /// </summary>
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
        /// Maps the stored payload's description byte at index 1 to a message, and codes not listed
        /// come back as an unknown error with the numeric value. m_Payload must hold at least 2
        /// bytes, which CheckPayloadForErrors checks before calling.
        /// </summary>
        public string DecodeAlertDescription(int alert)
        {
            const int descriptionByte = 1;

            var description = m_Payload[descriptionByte];
            switch (description)
            {
                case CloseNotify:
                    return "SSL: Connection closed.";
                case UnexpectedMessage:
                    return "SSL: Unexpected message.";
                case BadRecordMac:
                    return "SSL: Bad record.";
                case RecordOverflow:
                    return "SSL: Record Overflow.";
                case DecompressionFailure:
                    return "SSL: Decompression failure.";
                case HandshakeFailure:
                    return "SSL: Handshake failure. Unable to negotiate an acceptable set of security parameters given the options available.";
                case NoCertificate:
                    return "SSL: No certificate.";
                case BadCertificate:
                    return "SSL: Bad certificate.";
                case UnsupportedCertificate:
                    return "SSL: Unsupported certificate.";
                case CertificateRevoked:
                    return "SSL: Certificate revoked.";
                case CertificateExpired:
                    return "SSL: Certificate expired.";
                case CertificateUnknown:
                    return "SSL: Certificate unknown.";
                case IllegalParameter:
                    return "SSL: Illegal parameter.";
                case UnknownCA:
                    return "SSL: Unknown Certificate Authority.";
                case AccessDenied:
                    return "SSL: Access Denied.";
                case DecodeError:
                    return "SSL: Illegal parameter.";
                case DecryptError:
                    return "SSL: Decrypt Error.";
                case ExportRestrictionRESERVED:
                    return "SSL: Export Restriction.";
                case ProtocolVersion:
                    return "SSL: Protocol Version.";
                case InsufficientSecurity:
                    return "SSL: Insufficient Security.";
                case InternalError:
                    return "SSL: Internal Error.";
                case InappropriateFallback:
                    return "SSL: Inappropriate Fallback.";
                case UserCanceled:
                    return "SSL: User Canceled.";
                case NoRenegotiationRESERVED:
                    return "SSL: No Renegotiation.";
                case MissingExtension:
                    return "SSL: Missing Extension.";
                case UnsupportedExtension:
                    return "SSL: Unsupported Extension.";
                case CertificateUnobtainableRESERVED:
                    return "SSL: Certificate Unobtainable.";
                case UnrecognizedName:
                    return "SSL: Unrecognized Name.";
                case BadCertificateStatusResponse:
                    return "SSL: Bad Certificate Status Response.";
                case BadCertificateHashValueRESERVED:
                    return "SSL: Bad Certificate Hash Value.";
                case UnknownPSKIdentity:
                    return "SSL: Unknown PSK (Pre-Shared Key) Identity.";
                case CertificateRequired:
                    return "SSL: Certificate Required.";
                case NoApplicationProtocol:
                    return "SSL: No Application Protocol.";
                default:
                    return $"SSL: Unknown error - '{description}'";
            }
        }

        /// <summary>
        /// Acts only when header byte 0 marks an alert record and the payload has both level and
        /// description bytes; other records, such as handshake ones, pass unchecked. A fatal level
        /// is logged and thrown as a runtime exception with the decoded message; any other level is
        /// logged at info and the read carries on.
        /// </summary>
        public void CheckPayloadForErrors()
        {
            if (m_HeaderBuffer[0] == Alert && m_Payload != null && m_Payload.Length >= 2)
            {
                const int levelByte = 0;

                if (m_Payload[levelByte] == Fatal)
                {
                    var errorMessage = DecodeAlertDescription(m_Payload[1]);
                    m_Logger.Fatal($"Fatal: {errorMessage}");
                    throw new NewlookRuntimeException(errorMessage);
                }
                else
                {
                    m_Logger.Info(DecodeAlertDescription(m_Payload[1]));
                }
            }
        }

        #endregion


        public override void Flush()
        {
            m_InnerStream.Flush();
        }

        /// <summary>
        /// NetworkStream cannot seek, so Seek, SetLength, Length and Position all throw
        /// NotSupportedException from the inner stream.
        /// </summary>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return m_InnerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            m_InnerStream.SetLength(value);
        }

        /// <summary>
        /// Logs and inspects only the bytes actually read from offset, not the whole count
        /// requested; a 0-byte read at end of stream leaves the parse state unchanged.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var bytesRead = m_InnerStream.Read(buffer, offset, count);
            if (m_Logger.IsEnabled(LogLevel.Debug))
            {
                var newBuffer = new byte[bytesRead];
                Array.Copy(buffer, offset, newBuffer, 0, bytesRead);

                m_Logger.SslDebugHex(newBuffer, bytesRead, false);
            }

            m_Logger.Info("SSL Processing Handshake: " + m_ProcessingHandshake);

            if (m_ProcessingHandshake)
            {
                // Can throw on a fatal alert after the bytes are already in the caller's buffer.
                ProcessHandshake(buffer, offset, bytesRead);
            }

            return bytesRead;
        }

        /// <summary>
        /// Same steps as Read, awaiting the inner read; ConfigureAwait(false) lets the logging and
        /// parsing continue without returning to the caller's context.
        /// </summary>
        public async override Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
        {
            var bytesRead = await m_InnerStream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);

            if (m_Logger.IsEnabled(LogLevel.Debug))
            {
                var newBuffer = new byte[bytesRead];
                Array.Copy(buffer, offset, newBuffer, 0, bytesRead);

                m_Logger.SslDebugHex(newBuffer, bytesRead, false);
            }

            m_Logger.Info("SSL Processing Handshake (async): " + m_ProcessingHandshake);

            if (m_ProcessingHandshake)
            {
                ProcessHandshake(buffer, offset, bytesRead);
            }

            return bytesRead;
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // Stream.ReadAsync without a token calls the overload that takes one, which is
            // overridden here, so Begin/End callers get the same logging and handshake parsing.
            return ApmToTapHelper.ToBegin(ReadAsync(buffer, offset, count), callback, state);
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return ApmToTapHelper.ToEnd<int>(asyncResult);
        }


        /// <summary>
        /// Outgoing bytes are only logged, never parsed.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_Logger.IsEnabled(LogLevel.Debug))
            {
                var newBuffer = new byte[count];
                Array.Copy(buffer, offset, newBuffer, 0, count);

                m_Logger.SslDebugHex(newBuffer, count, true);
            }

            m_InnerStream.Write(buffer, offset, count);
        }


        public override bool CanRead
        {
            get
            {
                return m_InnerStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return m_InnerStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return m_InnerStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                return m_InnerStream.Length;
            }
        }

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
