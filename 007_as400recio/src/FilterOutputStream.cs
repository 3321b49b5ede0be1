/*
 * Forwards writes to an inner OutputStream, writing arrays one byte at a time, and passes flush
 * and close through to it.
 */
using ixrinia.Communications;

namespace as400recio
{
	//
	//  OUTPUT STREAM BASE CLASS
	//
	public class FilterOutputStream : OutputStream
	{
		protected OutputStream @out = new OutputStream();

		public FilterOutputStream(OutputStream outputStream)
		{
			@out.CopyFrom(outputStream);
		}
		public override int write( int b )
		{
			return @out.write(b); 
		}

		public void write(CByteArray b)
		{
			write(b, 0, b.GetSize());
		}

		public override int write( CByteArray b, int off = 0, int len = -1 )
		{ 
			// A negative len means the rest of the array from off, so 10 bytes with off 3 write 7.
			int maxLen = len < 0 ? b.GetCount() - off : len;
			for (int index=0; index < maxLen; ++index)
			{
		      @out.write(b[off+index]);
			}
			return maxLen;
		}

		public override void flush()
		{
			@out.flush();
		}

		public override void close()
		{
			// An IOException from flush is swallowed so that the inner stream is still closed.
			try
			{
				this.flush();
			}
			catch (IOException)
			{
			}
			@out.close();
		}
	}
}
