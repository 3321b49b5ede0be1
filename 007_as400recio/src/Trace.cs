using System;

namespace as400recio
{
    public class Trace
    {

        /// <summary>
        /// A private constructor keeps this class static-only; all state lives in static fields.
        /// </summary>
        private Trace()
        {
        }

        /// <summary>
        /// Returns the CString object representing the name of the file
        /// to which trace messages are written.
        /// </summary>
        public static CString getFileName()
        {
            return new CString(fileName_);
        }

        /// <summary>
        /// Tests for trace datastream trace type.
        /// </summary>
        public static Boolean isTraceDatastreamOn()
        {
            return traceDatastream_;
        }

        /// <summary>
        /// Tests for trace diagnostic trace type.
        /// </summary>
        public static Boolean isTraceDiagnosticOn()
        {
            return traceDiagnostic_;
        }

        /// <summary>
        /// Tests for trace error trace type.
        /// </summary>
        public static Boolean isTraceErrorOn()
        {
            return traceError_;
        }

        /// <summary>
        /// Tests for trace informational trace type.
        /// </summary>
        public static Boolean isTraceInformationOn()
        {
            return traceInfo_;
        }

        /// <summary>
        /// Tests for any type of tracing.
        /// </summary>
        public static Boolean isTraceOn()
        {
            return traceOn_;
        }

        /// <summary>
        /// Tests for trace warning trace type.
        /// </summary>
        public static Boolean isTraceWarningOn()
        {
            return traceWarning_;
        }


        /// <summary>
        /// Writes the current date and time to the trace destination.
        /// </summary>
        static private void logTimeStamp()
        {
            // print, not println, so the message follows on the same line after the timestamp and
            // two spaces.
            CString temp = new CString(CTime.GetCurrentTime().Format("%#c") + "  ");
            destination_.print(temp);
        }

        /// <summary>
        /// Logs a CString without data to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message is null.</exception>
        public static void log(int category, CString message)
        {
            // Check to see if trace category is valid.
            if (category < 0 || category > 4)
            {
                // The valid range 0 to 4 matches the five category constants below. A new constant
                // outside that range would be rejected here.
                throw new ExtendedIllegalArgumentException("category (" + Integer.toString(category) + ")", 2);
            }

            // Check to see if message is null.
            if (message == null)
            {
                // A null message is refused even when tracing is off.
                throw new NullPointerException("message");
            }

            // Check to see if "this" trace type is being traced.
            if (traceOn_ && traceCategory(category) == true)
            {
                // Write info to trace.
                logTimeStamp();
                // Nothing is written unless both traceOn_ and the category flag are on. For
                // example, setTraceOn(true) alone logs nothing.
                destination_.println(message);
            }

        }

        /// <summary>
        /// Logs a CString without data to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message is null.</exception>
        public static void log(int category, String message)
        {
            log(category, new CString(message));
        }

        /// <summary>
        /// Logs a CString with an integer value to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <param name="value"> The integer value to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message is null.</exception>
        public static void log(int category, CString message, int value)
        {
            // Check to see if trace category is valid.
            if (category < 0 || category > 4)
            {
                throw new ExtendedIllegalArgumentException("category (" + Integer.toString(category) + ")", 2);
            }

            // Check to see if message is null.
            if (message == null)
            {
                throw new NullPointerException("message");
            }

            // Check to see if "this" trace type is being traced.
            if (traceOn_ && traceCategory(category) == true)
            {
                // Write info to trace.
                logTimeStamp();
                // The message and value share one line, separated by two spaces, for example
                // "count  5".
                destination_.print(message + "  ");
                // The value is written in decimal via Integer.toString.
                destination_.println(Integer.toString(value));
            }
        }

        /// <summary>
        /// Logs a CString with an integer value to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <param name="value"> The integer value to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message is null.</exception>
        public static void log(int category, String message, int value)
        {
            log(category, new CString(message), value);
        }

        /// <summary>
        /// Logs a CString with an boolean value to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <param name="value"> The boolean value to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message is null.</exception>
        public static void log(int category, CString message, Boolean value)
        {
            // Check to see if trace category is valid.
            if (category < 0 || category > 4)
            {
                throw new ExtendedIllegalArgumentException("category (" + Integer.toString(category) + ")", 2);
            }

            // Check to see if message is null.
            if (message == null)
            {
                throw new NullPointerException("message");
            }

            // Check to see if "this" trace type is being traced.
            if (traceOn_ && traceCategory(category) == true)
            {
                // Write info to trace.
                logTimeStamp();
                destination_.print(message + "  ");

                // The value is written as the literal text true or false.
                if (value == true)
                {
                    destination_.println("true");
                }
                else
                {
                    destination_.println("false");
                }
            }
        }

        /// <summary>
        /// Logs a CString with a portion of a byte array to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <param name="data"> An array of bytes containing data to write to the trace destination.</param>
        /// <param name="offset"> Offset into the byte array at which to start printing data.</param>
        /// <param name="length"> The number of bytes to print.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message or data is null.</exception>
        public static void log(int category, CString message, CByteArray data, int offset, int length)
        {
            // Check to see if trace category is valid.
            if (category < 0 || category > 4)
            {
                throw new ExtendedIllegalArgumentException("category (" + Integer.toString(category) + ")", 2);
            }

            // Check to see if message is null.
            if (message == null)
            {
                throw new NullPointerException("message");
            }

            // Check to see if "this" trace type is being traced.
            if (traceOn_ && traceCategory(category) == true)
            {
                // Write info to trace.
                logTimeStamp();
                destination_.println(message);
                // The byte dump starts on the line after the message.
                printByteArray(data, offset, length);
            }
        }

        public static void log(int category, string message, CByteArray data, int offset, int length)
        {
            log(category, new CString(message), data, offset, length);
        }

        /// <summary>
        /// Logs a CString with a byte array to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <param name="data"> An array of bytes containing data to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message or data is null.</exception>
        public static void log(int category, CString message, CByteArray data)
        {
            // Logs the whole array: offset 0 and length equal to the array size.
            log(category, message, data, 0, data.GetSize());
        }

        /// <summary>
        /// Logs a CString with a byte array to the trace destination.
        /// </summary>
        /// <param name="category"> Trace category to use when writing a message. This can be one of
        /// the following values:
        ///<UL>
        ///<LI>Trace.ERROR
        ///<LI>Trace.DIAGNOSTIC
        ///<LI>Trace.WARNING
        ///<LI>Trace.INFORMATION
        ///<LI>Trace.DATASTREAM
        ///</UL></param>
        /// <param name="message"> The CString to write to the trace destination.</param>
        /// <param name="data"> An array of bytes containing data to write to the trace destination.</param>
        /// <exception cref="ExtendedIllegalArgumentException"> If category is not one of the
        /// category values.</exception>
        /// <exception cref="NullPointerException"> If message or data is null.</exception>
        public static void log(int category, String message, CByteArray data)
        {
            log(category, new CString(message), data);
        }

        /// <summary>
        /// Formats an array of bytes in hex an prints it to the trace destination.
        /// </summary>
        static private void printByteArray(CByteArray data)
        {
            printByteArray(data, 0, data.GetSize());
        }

        /// <summary>
        /// Formats a portion of an array of bytes in hex an prints it to the trace destination.
        /// </summary>
        /// <param name="data"> Array of bytes to print.</param>
        /// <param name="offset"> Offset into the array at which to start printing.</param>
        /// <param name="length"> Number of bytes to print.</param>
        /// <exception cref="NullPointerException"> If data is null.</exception>
        /// <exception cref="IndexOutOfBoundsException"> If offset or length cause the print to
        /// exceed the array bounds.</exception>
        static private void printByteArray(CByteArray data, int offset, int length)
        {
            // Format and print byte array contents in hex.
            int i = 0;
            while (i < length)
            {
                // The high nibble is printed first. For example, byte 0x3C gives '3' then 'C',
                // printed as "3C ".
                int intHigh = (data[offset] >> 4) & 0xF;
                int intLow = data[offset] & 0xF;

                // Values 10 to 15 map to 'A' to 'F', so the dump uses uppercase hex.
                char cLow = (char)(intLow < 10 ? '0' + intLow : 'A' + intLow - 10);
                char cHigh = (char)(intHigh < 10 ? '0' + intHigh : 'A' + intHigh - 10);

                // Print output to trace.
                destination_.print(cHigh);
                destination_.print(cLow);
                destination_.print(" ");

                // Format output.
                if ((i & 15) == 15)
                {
                    destination_.println(" ");
                }
                i++;
                offset++;
            }

            // Format output.
            if ((i & 15) != 15)
            {
                destination_.println(" ");
            }
        }

        /// <summary>
        /// Sets whether trace for errors is enabled.
        /// </summary>
        public static void setTraceErrorOn(Boolean traceError)
        {
            traceError_ = traceError;
        }

        /// <summary>
        /// Sets whether trace for datastreams is enabled.
        /// </summary>
        public static void setTraceDatastreamOn(Boolean traceDatastream)
        {
            traceDatastream_ = traceDatastream;
        }

        /// <summary>
        /// Sets whether trace for diagnostic information is enabled.
        /// </summary>
        public static void setTraceDiagnosticOn(Boolean traceDiagnostic)
        {
            traceDiagnostic_ = traceDiagnostic;
        }

        /// <summary>
        /// Sets the name of the file where trace messages will be written.
        /// </summary>
        public static void setFileName(CString fileName)
        {
            // Flush old destination and close
            destination_.flush();

            // Set up new destination.
            if (fileName != new CString(""))
            {
                // A non-empty name sends all later trace output to that file.
                destination_.open(fileName);
                fileName_ = fileName;
            }
            else
            {
                // fileName_ is non-empty only after a file was named here, so close runs only in
                // that case.
                if (fileName_ != new CString(""))
                {
                    destination_.close();
                }
                fileName_ = new CString();
                destination_.open(""); //Reset destination to std out
            }
        }

        /// <summary>
        /// Sets whether trace for informational messages is enabled.
        /// </summary>
        public static void setTraceInformationOn(Boolean traceInfo)
        {
            traceInfo_ = traceInfo;
        }

        /// <summary>
        /// Enables Trace:
        /// </summary>
        public static void setTraceOn(Boolean traceOn)
        {
            // This is the master switch; each category flag also has to be on for output to
            // appear.
            traceOn_ = traceOn;
        }

        /// <summary>
        /// Sets whether trace for warnings is enabled.
        /// </summary>
        public static void setTraceWarningOn(Boolean traceWarning)
        {
            traceWarning_ = traceWarning;
        }

        /// <summary>
        /// Check to see if a trace category should be traced.
        /// </summary>
        static private Boolean traceCategory(int category)
        {
            Boolean isOn = false;
            // The log methods check the range 0 to 4 first, so the default case is reached only by
            // a value outside the five constants.
            switch (category)
            {
                case INFORMATION:
                    isOn = traceInfo_;
                    break;
                case WARNING:
                    isOn = traceWarning_;
                    break;
                case ERROR:
                    isOn = traceError_;
                    break;
                case DIAGNOSTIC:
                    isOn = traceDiagnostic_;
                    break;
                case DATASTREAM:
                    isOn = traceDatastream_;
                    break;
                default:
                    // "Category not valid"
                    throw new InternalErrorException(6);
            }

            return (isOn);
        }

        // Trace type values.
        public const int DATASTREAM = 0;
        /// <summary>
        /// The constants run 0 to 4 without gaps, which the range checks in log rely on.
        /// </summary>
        public const int DIAGNOSTIC = 1;
        public const int ERROR = 2;
        public const int INFORMATION = 3;
        public const int WARNING = 4;
        /// <summary>
        /// All flags start off, so nothing is traced until setTraceOn and at least one category are
        /// enabled.
        /// </summary>
        private static bool traceOn_ = false;
        private static bool traceInfo_ = false;
        private static bool traceWarning_ = false;
        private static bool traceError_ = false;
        private static bool traceDiagnostic_ = false;
        private static bool traceDatastream_ = false;
        private static CString fileName_ = new CString(); //Added as a member instead of a variable in setFileName().
        /// <summary>
        /// Output goes to this writer until setFileName changes it.
        /// </summary>
        static private PrintWriter destination_ = new PrintWriter(new CString("Trace.txt"));
    }
}
