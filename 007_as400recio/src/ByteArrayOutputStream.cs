namespace as400recio
{
	/// <summary>
	/// An output stream that collects the bytes written to it in memory.
	/// </summary>
	public class ByteArrayOutputStream : OutputStream
	{
		private readonly CByteArray buffer_ = new CByteArray();

		public override int write(CByteArray b, int off = 0, int len = -1)
		{
			if (len < 0)
			{
				len = b.GetSize() - off;
			}
			int start = buffer_.GetSize();
			buffer_.SetSize(start + len);
			_System.arraycopy(b, off, buffer_, start, len);
			return len;
		}

		public override int write(int i)
		{
			buffer_.Add((byte)i);
			return 1;
		}

		public int size()
		{
			return buffer_.GetSize();
		}

		/// <summary>
		/// Copies the bytes written so far into target, which takes their size.
		/// </summary>
		public void toByteArray(CByteArray target)
		{
			target.Copy(buffer_);
		}
	}
}
