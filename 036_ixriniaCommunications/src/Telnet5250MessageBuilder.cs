/*
 * Reassembles 5250 batch-mode messages that may arrive split across several network reads, handing
 * each complete body to a caller-supplied delegate. ProcessBatchMessage first collects a
 * fixed-size batch header into m_WorkHeaderStream, then copies the remaining bytes into
 * m_BodyStream until the length given in that header has arrived. Counters kept between calls let
 * a header or body finish in a later buffer. Dispose closes both streams.
 */
using System;

using ixrinia.Utilities;
using System.IO;

namespace ixrinia.Communications
{
	public class Telnet5250MessageBuilder : IDisposable
	{
		public int BufferSize;
		public short WorkHeaderSize;
		public short BatchModeWorkHeaderSize;

		private BufferState m_s5250BufferState;

		private int m_bufferLengthReceived;
		private int m_lastPassThruLength;
		private int m_headerLengthReceived;

		private byte [] m_inBuff;

		private BufferIterator m_bufferAddress;

		private S5250DataStreamHeader? m_WorkHeader;
		private S5250BatchModeDataStreamHeader? m_BatchModeWorkHeader;

		MemoryStream m_WorkHeaderStream;
		MemoryStream m_BodyStream;

		public Telnet5250MessageBuilder()
		{
			BufferSize = 16384;
			// Sizes come from the marshalled struct layouts, so they match what
			// MarshalHelper.RawDeserialize expects.
			WorkHeaderSize = (short)System.Runtime.InteropServices.Marshal.SizeOf( typeof(S5250DataStreamHeader) );
			BatchModeWorkHeaderSize = (short)System.Runtime.InteropServices.Marshal.SizeOf( typeof(S5250BatchModeDataStreamHeader) );

			m_s5250BufferState = BufferState.Clean;

			m_bufferLengthReceived = 0;
			m_lastPassThruLength = 0;
			m_headerLengthReceived = 0;

			m_inBuff = new byte [BufferSize];

			m_WorkHeaderStream = new MemoryStream();
			m_BodyStream = new MemoryStream();
		}

		#region IDisposable Members

		/// <summary>
		/// With disposing false this calls itself with true, so the finalizer path also closes both
		/// streams.
		/// </summary>
		private void performDispose(bool disposing)
		{
			if (disposing)
			{
				// managed object cleanup

				MemoryStream messageheader_stream = m_WorkHeaderStream;
				if (null != messageheader_stream)
				{
					messageheader_stream.Close();
					m_WorkHeaderStream = null;
				}

				MemoryStream messagebody_stream = m_BodyStream;
				if ( null != messagebody_stream )
				{
					messagebody_stream.Close();
					m_BodyStream = null;
				}
			}
			else
			{
				// destructor-only code
				this.performDispose(true);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			this.performDispose(disposing);
		}

		public void Dispose()
		{
			// clean up managed and unmanaged resources
			Dispose(true);
			// tell the GC that the Finalize process no longer needs
			// to be run for this object.
			GC.SuppressFinalize(this);
		}

		~Telnet5250MessageBuilder()
		{
			// do not re-create Dispose clean-up code here
			// calling Dispose(false) is optimal in terms of
			// readability and maintainability

			Dispose (false);
		}

		#endregion

		/// <summary>
		/// Returns 0 if no message completes in this buffer, otherwise the code from the last
		/// delegate call; unfinished bytes stay buffered for the next call.
		/// </summary>
		public SenseErrorCode ProcessBatchMessage( byte[] buffer, ProcessMessageDelegate processMessageProc )
		{
			SenseErrorCode retVal = 0;
			int bufferLeft = buffer.Length;
			BufferIterator bufferPos = new BufferIterator(buffer);

			int readThisRound;

			// If the carried-over header bytes plus this buffer cannot fill a header, everything
			// goes to the header stream below.
			if ((m_headerLengthReceived + bufferLeft) >= this.BatchModeWorkHeaderSize)
			{
				do
				{
					// Zero when a full header was kept from an earlier call whose body was still
					// incomplete.
					int readForHeader = this.BatchModeWorkHeaderSize - m_headerLengthReceived;
					if( readForHeader > 0 )
					{
						m_WorkHeaderStream.Write( bufferPos.RemainingBuffer(), 0, readForHeader );
						m_headerLengthReceived = this.BatchModeWorkHeaderSize;
					}
					bufferLeft -= readForHeader;

					// The header's first four bytes, converted from network order, minus the
					// header size plus 4: for example a value of 100 with a 10-byte header gives
					// 94 body bytes.
					uint batchLength = (uint)(NetworkHelper.NetworkToHostOrder(
						BitConverter.ToInt32( m_WorkHeaderStream.ToArray(), 0 ) ) - this.BatchModeWorkHeaderSize + 4);

					S5250DataStreamHeader dataHeader;

					// Body bytes received so far, counting earlier calls.
					int totalRead = m_bufferLengthReceived + bufferLeft;

					// skip past the bytes read to read the header
					bufferPos += readForHeader;

					m_BodyStream.Write( bufferPos.RemainingBuffer(), 0, bufferPos.Remaining );

					// Body still short: keep the header and return, so the next call resumes
					// filling the body.
					if( (uint)totalRead < batchLength ) // we didn't read the entire message
					{
						// record the amount read thus far, adding amounts from previous reads
						m_bufferLengthReceived = (ushort)bufferLeft + m_bufferLengthReceived;
						return retVal;
					}

					S5250BatchModeDataStreamHeader BatchModeWorkHeader =
						MarshalHelper.RawDeserialize<S5250BatchModeDataStreamHeader>(
							m_WorkHeaderStream.ToArray());

					// Only Opcode is copied from the batch header into the header passed on.
					dataHeader = new S5250DataStreamHeader();
					dataHeader.Opcode = BatchModeWorkHeader.Opcode;

					m_WorkHeader = dataHeader;

					byte[] body = new byte[batchLength];
					Array.Copy( m_BodyStream.ToArray(), body, batchLength );

					retVal = processMessageProc( dataHeader, body );

					// Only the bytes of this message that came in this buffer are skipped, since
					// earlier parts were counted in m_bufferLengthReceived.
					readThisRound = (int)batchLength - m_bufferLengthReceived;

					bufferPos += readThisRound;

					// Rewinding lets the next message overwrite both streams from the start.
					m_WorkHeaderStream.Position = 0;
					m_BodyStream.Position = 0;
					m_headerLengthReceived = 0;
					m_bufferLengthReceived = 0;

					bufferLeft -= readThisRound;

				} while (bufferLeft >= this.BatchModeWorkHeaderSize);
			}

			// Fewer bytes than a header remain; they are kept as the start of the next header.
			if (bufferLeft > 0)
			{
				m_WorkHeaderStream.Write( bufferPos.RemainingBuffer(), 0, bufferLeft );
				m_headerLengthReceived = (ushort)bufferLeft + m_headerLengthReceived;
			}

			return retVal;
		}

		public BufferState State
		{
			get { return m_s5250BufferState; }
		}
	}
}
