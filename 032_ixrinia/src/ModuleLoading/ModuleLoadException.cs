/*
 * Defines the exceptions raised when a C++ module fails to load.
 * ModuleLoadExceptionHandlerException adds a second, nested exception to the primary one carried
 * in InnerException. It writes and reads that nested exception under the serialization key
 * "NestedException", so it survives being serialized and rebuilt. ToString prints the type, the
 * message and both exception texts between start and end markers.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace ModuleLoading
{
    [Serializable]
    class ModuleLoadException : Exception
    {
        /// <summary>
        /// Serialization constructor used by the formatter to rebuild the exception; the derived
        /// class chains to it before restoring its own field.
        /// </summary>
        protected ModuleLoadException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public ModuleLoadException(
            string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        public ModuleLoadException(
            string message)
            : base(message)
        {
        }

        /// <summary>
        /// Public text describing a failure that followed the primary one, for prefixing to
        /// messages.
        /// </summary>
        public const String Nested =
            "A nested exception occurred after the primary exception that caused " +
            "the C++ module to fail to load.\n";
    }

    [Serializable]
    class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders follow the args array built in ToString: {0} runtime type, {1} message, {2}
        /// InnerException text, {3} NestedException text.
        /// </summary>
        private const string formatString =
            "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n" +
            "\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        protected ModuleLoadExceptionHandlerException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            String tmp;
            Type typeObj = typeof(Exception);

            tmp = "NestedException";
            // The key must match the name GetObjectData writes; if it is absent, GetValue throws
            // SerializationException and deserialization fails.
            NestedException = (Exception)info.GetValue(tmp, typeObj);

            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException(
           string message,
           Exception innerException,
           Exception nestedException)
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        /// <summary>
        /// Backed by exceptionObject and may be null when no nested failure was recorded.
        /// </summary>
        public Exception NestedException
        {
            get
            {
                return exceptionObject;
            }
            set
            {
                exceptionObject = value;
            }
        }

        public override string ToString()
        {
            object[] args = new object[4];
            string stackTrace;
            string stackTraceNested;

            // A missing inner or nested exception becomes an empty string, so its section prints
            // as an empty block between its markers.
            if (InnerException != null)
                stackTrace = InnerException.ToString();
            else
                stackTrace = String.Empty;

            if (NestedException != null)
                stackTraceNested = NestedException.ToString();
            else
                stackTraceNested = String.Empty;

            String excMessage;

            // The runtime Type rather than a fixed name, so a subclass prints its own type name.
            args[0] = this.GetType();

            if (Message != null)
                excMessage = Message;
            else
                excMessage = String.Empty;

            args[1] = excMessage;

            if (stackTrace != null)
                args[2] = stackTrace;
            else
                args[2] = String.Empty;

            if (stackTraceNested != null)
                args[3] = stackTraceNested;
            else
                args[3] = String.Empty;

            String s = String.Format(formatString, args);

            GC.KeepAlive(this);

            return s;
        }

        [System.Security.SecurityCritical]
        override public void GetObjectData(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Base data (message, inner exception and so on) is stored first, then the nested
            // exception under the key the serialization constructor reads back.
            base.GetObjectData(info, context);

            Exception tmp;
            Type typeObj = typeof(Exception);
            tmp = NestedException;

            info.AddValue("NestedException", tmp, typeObj);

            GC.KeepAlive(this);
        }

        private Exception exceptionObject;
    };
}
