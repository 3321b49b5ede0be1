using ixrinia.Resources;
using System;
using System.Security.Permissions;

namespace ixrinia.Utilities
{
    [Serializable]
    public class NewlookRuntimeException : ApplicationException
    {
        /// <summary>
        /// -1 marks an exception built from a plain description with no code.
        /// </summary>
        public int ErrorCode { get; }

        public NewlookRuntimeException()
            : base(ErrorMessage.Format(RuntimeErrors.NoMessage))
        {
            // Code is the numeric value of RuntimeErrors.NoMessage, matching the message above.
            ErrorCode = (int)RuntimeErrors.NoMessage;
        }

        public NewlookRuntimeException(string description)
            : base(description)
        {
            ErrorCode = -1;
        }

        public NewlookRuntimeException(string description, Exception innerException)
            : base(description, innerException)
        {
            ErrorCode = -1;
        }

        /// <summary>
        /// Message text comes from ErrorMessage.Format using the code and arguments.
        /// </summary>
        protected NewlookRuntimeException(int errorCode, params string[] args)
            : base(ErrorMessage.Format(errorCode, args))
        {
            ErrorCode = errorCode;
        }

        protected NewlookRuntimeException(int errorCode, Exception innerException, params string[] args)
            : base(ErrorMessage.Format(errorCode, args), innerException)
        {
            ErrorCode = errorCode;
        }

        protected NewlookRuntimeException(string description, int errorCode)
            : base(description)
        {
            ErrorCode = errorCode;
        }

        protected NewlookRuntimeException(string description, int errorCode, Exception innerException)
            : base(description, innerException)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// Proper place for this class is in the ResourceStrings library,
    /// but due to class location we cannot define a static Format function
    /// that is based on EnumBase without <b>circular references</b><br/>
    /// The only options, re-implement the base of an enum as an interface or
    /// keep it here instead of ResourceStrings. Might be ok to separate the library itself.
    /// </summary>
    /// <typeparam name="TErrorEnumType">The type of the error enum type.</typeparam>
    public class NewlookRuntimeEnumException<TErrorEnumType> : NewlookRuntimeException where TErrorEnumType : struct, IConvertible
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewlookRuntimeEnumException{TErrorEnumType}"/> class.
        /// </summary>
        /// <param name="newlookError">The newlook error.</param>
        public NewlookRuntimeEnumException(TErrorEnumType newlookError)
            : base(ErrorMessage.Format(newlookError), Convert.ToInt32(newlookError))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewlookRuntimeEnumException{TErrorEnumType}"/> class.
        /// </summary>
        /// <param name="newlookError">The Newlook error.</param>
        /// <param name="args">The args.</param>
        public NewlookRuntimeEnumException(TErrorEnumType newlookError, params string[] args)
            : base(ErrorMessage.Format(newlookError, args), Convert.ToInt32(newlookError))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewlookRuntimeEnumException{TErrorEnumType}"/> class.
        /// </summary>
        /// <param name="newlookError">The Newlook error.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="args">The args.</param>
        public NewlookRuntimeEnumException(TErrorEnumType newlookError, Exception innerException, params string[] args)
            : base(ErrorMessage.Format(newlookError, args), Convert.ToInt32(newlookError), innerException)
        {
        }

        /// <summary>
        /// Convert.ToInt32 gives the enum's numeric value and throws OverflowException for values
        /// outside the int range.
        /// </summary>
        protected NewlookRuntimeEnumException(string description, TErrorEnumType newlookError)
            : base(description, Convert.ToInt32(newlookError))
        {
        }

        /// <summary>
        /// Takes a raw code, for callers that have no enum value.
        /// </summary>
        protected NewlookRuntimeEnumException(string description, int errorCode)
            : base(description, errorCode)
        {
        }
    }
}
