/*
 * Wraps a Win32 error code in a PlatformException and keeps the numeric code available through
 * Win32ErrorCode.
 */
namespace ixrinia.Utilities
{
    public class Win32Exception : PlatformException
    {
        private uint m_dwError;

        public Win32Exception(uint win32ErrorCode, string description) : base(description)
        {
            m_dwError = win32ErrorCode;
        }

        /// <summary>
        /// Hands the error code itself to the base constructor in place of a description.
        /// </summary>
        public Win32Exception(uint win32ErrorCode) : base(win32ErrorCode)
        {
            m_dwError = win32ErrorCode;
        }

        public uint Win32ErrorCode
        {
            get { return m_dwError; }
        }


    }
}
