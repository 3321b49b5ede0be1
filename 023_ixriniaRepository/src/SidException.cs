/*
 * Exception for .sid errors that builds its message from an Errors code, an optional single
 * argument and an optional CIndexException. It keeps the CIndex error code, which is zero when
 * there is no inner exception.
 */
using System;

using ixrinia.CIndex;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// Exception class for errors encountered when .sid errors occur and CIndex
    /// is not in use.
    /// </summary>
    public class SidException : NewlookRuntimeException
    {
        #region Constructors
        /// <summary>
        /// Constructors without a CIndexException record NLCDE_OK and pass a blank CIndex message,
        /// so only the Errors text and the run-check text appear.
        /// </summary>
        public SidException(Errors errorCode)
            : base(GenerateErrorMessage(errorCode, NLCDE_OK, "", new string[0]), (int)errorCode) { m_CIndexErrorCode = NLCDE_OK; }

        public SidException(Errors errorCode, string arg)
            : base(GenerateErrorMessage(errorCode, NLCDE_OK, "", MakeArgs(arg)), (int)errorCode) { m_CIndexErrorCode = NLCDE_OK; }

        public SidException(CIndexException innerException, Errors errorCode)
            : base(GenerateErrorMessage(errorCode, innerException.ErrorCode, innerException.Message, new string[0]), (int)errorCode, innerException) { m_CIndexErrorCode = innerException.ErrorCode; }

        public SidException(CIndexException innerException, Errors errorCode, string arg)
            : base(GenerateErrorMessage(errorCode, innerException.ErrorCode, innerException.Message, MakeArgs(arg)), (int)errorCode, innerException) { m_CIndexErrorCode = innerException.ErrorCode; }
        #endregion

        #region Properties
        /// <summary>
        /// NLCDE_OK (0) unless the exception wraps a CIndexException, in which case it is that
        /// exception's code.
        /// </summary>
        public int CIndexErrorCode => m_CIndexErrorCode;
        #endregion

        #region Functions
        private static string[] MakeArgs(string arg)
        {
            return new string[] { arg };
        }

        /// <summary>
        /// For a sharing violation (19), the CIndex message is appended directly. For any other
        /// code, a nonzero CIndex code adds the database-error text plus the CIndex message, and
        /// the run-check text follows in every such case. For example, code 5 gives base +
        /// database-error text + CIndex message + run-check text, while code 0 gives base +
        /// run-check text.
        /// </summary>
        private static string GenerateErrorMessage(Errors errorCode, int cindexErrorCode, string cindexErrorMessage, string[] args)
        {
            try
            {
                string message = ErrorMessage.Format(errorCode, args);

                if (cindexErrorCode != NLCDE_SHARING_VIOLATION)
                {
                    if (cindexErrorCode != NLCDE_OK)
                    {
                        message = message + ErrorMessage.Format((Strings)IDS_SIDDBERR) + cindexErrorMessage;
                    }
                    message = message + ErrorMessage.Format((Strings)IDS_RUNCHKSID);
                }
                else
                {
                    message = message + cindexErrorMessage;
                }

                return message;
            }
            catch (PlatformException)
            {
                // If resource formatting throws PlatformException, only the CIndex message is
                // returned.
                return cindexErrorMessage;
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// These codes are compared with CIndexException.ErrorCode, and the two IDS values are cast
        /// to Strings to pick resource texts.
        /// </summary>
        private const int NLCDE_OK = 0;
        private const int NLCDE_SHARING_VIOLATION = 19;
        private const int IDS_SIDDBERR = 5702;
        private const int IDS_RUNCHKSID = 5703;
        private int m_CIndexErrorCode;
        #endregion
    }
}
