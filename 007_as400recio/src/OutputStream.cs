using System;
using System.Net.Sockets;

namespace as400recio {
	/// <summary>
	/// Writer over an optional CTCSocket; without a socket every write returns -1.
	/// </summary>
	public class OutputStream : Object {
		//
		// Constructors
		//
		public OutputStream(CTCSocket psock) {
			m_pSocket = psock;
		}
		public OutputStream() {
			m_pSocket = null;
		}

		//
		// Instance methods
		//
		
		/**
		* Flushes this application data stream
		*/
		public virtual void flush() {
		}

		/**
		* Writes the specified data to the stream.
		* Sends the data immediately and does not buffer it.
		* @param b The buffer containing data that will be written.
		* @param off Offset into buffer where to start reading.
		* @param len Number of bytes to be written. If -1 write the entire buffer.
		* @exception IOException If an error occurs while writing to the application data stream.
		*/
		public virtual int write(CByteArray b, int off = 0, int len = -1) {
			if (m_pSocket != null) {
				// len -1 writes the whole buffer from off.
				return m_pSocket.send(b, off, len);
			}
			return -1;
		}

		public virtual int write(int i) {
			CByteArray b = new CByteArray();
			b.SetSize(1, -1);
			// Only the low 8 bits of i are sent.
			b[0] = (byte)i;

			if (m_pSocket != null) {
				return m_pSocket.send(b, 0, 1);
			}
			else {
				return -1;
			}
		}
		/**
		* Closes this output stream and releases any system resources associated with the stream.
		*/
		public virtual void close() {
			if (m_pSocket != null) {
				// Closes the shared socket, which also ends any InputStream on it.
				m_pSocket.close();
			}
		}

		//
		// Properties
		//
		private readonly CTCSocket m_pSocket = null;
	}
}
