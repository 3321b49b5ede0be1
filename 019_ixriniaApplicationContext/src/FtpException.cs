/*
 * Exception thrown by the FTP session, carrying a RuntimeErrors code and optionally an inner
 * exception. Of any extra string arguments, only the first is passed on, and an empty string
 * stands in when none is given.
 */
using System;
using System.Linq;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    [Serializable]
    public class FtpException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        public FtpException(RuntimeErrors runtimeError)
            : base(runtimeError)
        {

        }

        public FtpException(RuntimeErrors runtimeError, params string[] args)
            : base(runtimeError, new[] { args.FirstOrDefault() ?? string.Empty })
        {

        }

        public FtpException(RuntimeErrors runtimeError, Exception innerException, params string[] args)
            : base(runtimeError, innerException, new[] { args.FirstOrDefault() ?? string.Empty })
        {

        }

    }
}
