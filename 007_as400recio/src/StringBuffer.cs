using System.Linq;

namespace as400recio
{
    public class StringBuffer
    {
        /// <summary>
        /// The internal buffer
        /// </summary>
        private CString _buffer = new CString();

        /// <summary>
        /// Creates an instance of the StringBuffer object with the specified string.
        /// </summary>
        public StringBuffer(string str)
        {
            _buffer = new CString(str);
        }

        /// <summary>
        /// Creates an instance of the StringBuffer object with the specified string.
        /// </summary>
        public StringBuffer(CString str)
        {
            // Unlike the string overload, the given CString object is stored directly with no new
            // CString made.
            _buffer = str;
        }

        /// <summary>
        /// Creates an empty instance of the StringBuffer object
        /// </summary>
        public StringBuffer()
        {
        }

        /// <summary>
        /// This method trims the leading and trailing blanks from the buffer.
        /// </summary>
        public StringBuffer trim()
        {
            // Blanks are removed from both ends. The result is cast back because the trim calls do
            // not return CString.
            _buffer = _buffer.TrimLeft().TrimRight();
            return this;
        }

        /// <summary>
        /// Returns the length of the buffer.
        /// </summary>
        /// <returns>Returns the length of the buffer</returns>
        public int length()
        {
            return _buffer.GetLength();
        }

        /// <summary>
        /// Returns the string in the buffer.
        /// </summary>
        public CString toString()
        {
            // Callers get a new CString, not the buffer field itself.
            return new CString(_buffer);
        }

        /// <summary>
        /// Appends the specified string to this buffer.
        /// </summary>
        public void append(CString str)
        {
            _buffer += str;
        }

        /// <summary>
        /// Appends the specified string to this buffer.
        /// </summary>
        public void append(string pstr)
        {
            _buffer += pstr;
        }
    }
}
