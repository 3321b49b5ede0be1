using System;
using System.Text;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Any exception thrown will be converted to an enumerated derivative of this indicating the original cause.
    /// </summary>
    public class ActionException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        public ActionException(RuntimeErrors error) : base(error)
        {
        }

        public ActionException(RuntimeErrors error, params string[] args) : base(error, args)
        {
        }

        public ActionException(string description, RuntimeErrors error) : base(description, error)
        {
        }

        public ActionException(string strDescription, int iError) : base(strDescription, iError)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Exception"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        /// <param name="args">Substitution arguments to fill in the detail text</param>
        /// <param name="error">The Enumerated value representative of this type of error.</param>
        public ActionException(RuntimeErrors error, Exception innerException, params string[] args) : base(error,
            innerException, args)
        {
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// Override of the existing Message to insert the inner exceptioan message.
        /// </summary>
        public override string Message
        {
            get
            {
                // With no inner exception, the base message is returned unchanged.
                if (InnerException == null) return base.Message;

                var builder = new StringBuilder(base.Message);
                // The inner message is appended on a new line only if the base text does not
                // already contain it, so it is not shown twice.
                if (!base.Message.Contains(InnerException.Message))
                {
                    builder.AppendLine();
                    builder.Append(InnerException.Message);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Same text as Message, including any appended inner-exception message.
        /// </summary>
        public string Description => Message;
    }
}
