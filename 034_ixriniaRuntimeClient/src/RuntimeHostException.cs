/*
 * Exception carrying a description and an integer error code. The description-only constructor
 * stores -1, so a code of -1 appears whenever none was supplied.
 */
using System;

namespace ixrinia.RuntimeClient
{
    public class RuntimeHostException : Exception
    {
        public RuntimeHostException(String description, int iErrorCode)
            : base(description)
        {
            this.m_ErrorCode = iErrorCode;
        }
        public RuntimeHostException(String description)
            : base(description)
        {
            this.m_ErrorCode = -1;
        }

        public int ErrorCode
        {
            get { return this.m_ErrorCode; }
        }
        private int m_ErrorCode;
    }
}
