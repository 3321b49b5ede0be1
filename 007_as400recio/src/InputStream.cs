using System;

namespace as400recio {
	/// <summary>
	/// Thin reader over a CTCSocket; it owns no buffer of its own.
	/// </summary>
	public class InputStream : Object {

		//
		// Constructors
		//
		public InputStream(CTCSocket psock)
		{
			this.m_pSocket = psock;
		}
		//
		// Instance methods
		//

		/**
		* Reads up to a specified number of bytes from this application data stream.
		* The data is written into a buffer.
		* The number of bytes that were actually read is returned as an integer.
		* <p>This method will block until input data is available,
		* an I/O error occurs, or the end of the stream is reached.</p>
		* @param b Buffer into which the data is read.
		* @param offset Starting offset in the buffer where data is written.
		* @param len Maximum number of bytes to read. If 0 read all bytes.
		* @return The number of bytes actually read, 0 if none was read. -1 if the end of the stream is reached.
		*/
		public int read(CByteArray b, int offset = 0, int len = 0) {
			// len 0 asks for all available bytes; -1 signals end of stream, 0 that nothing was
			// read.
			return m_pSocket.receive(b, offset, len);
		}
		
		/**
		* Closes this input steam and releases any system resources associated with the stream.
		*/
		public void close() {
			// Closing the stream closes the shared socket, so any writer on it is closed too.
			m_pSocket.close ();
		}


        private readonly CTCSocket m_pSocket = null;
    }
}
