/*
 * Holds the details of one application crash and renders them as a plain-text report. CrashReport
 * carries user, machine, application and exception data as settable properties, and
 * CrashExceptionInfo records the data of one exception. ToFormattedString passes each value to a
 * SuperXML Compiler under a key that matches a {{placeholder}} in a fixed template, then returns
 * the compiled string. Only the first CrashExceptionInfo fills the exception section, and the
 * report-level StackTrace, split into lines, fills the repeated stack trace block.
 */
using System;
using System.Diagnostics;
using System.IO;
using SuperXML;

namespace CrashReporterTypes
{
    public class CrashReport
    {
        /// <summary>
        /// Each {{Name}} placeholder takes the value of the key with the same name added in
        /// ToFormattedString. ExceptionType appears twice, so one key fills both the summary and
        /// the exception section. The sxRun element with sxRepeat writes its body once for each
        /// item of ExceptionStackTrace, so every line is followed by CRLF.
        /// </summary>
        private const string CrashReportTemplate =
            " SUMMARY:\r\n" +
            "   Exception    : {{ExceptionType}}\r\n" +
            "   Hash         : {{HashCode}}\r\n" +
            "   Time         : {{ExceptionTime}}\r\n" +
            "\r\n" +
            " USER:\r\n" +
            "   User Name    : {{UserName}}\r\n" +
            "   Windows User : {{WindowsUser}}\r\n" +
            "   Organization : {{Organization}}\r\n" +
            "   Email        : {{UserEmail}}\r\n" +
            "   Machine      : {{MachineName}}\r\n" +
            "   Comment      : {{UserComment}}\r\n" +
            "\r\n" +
            " APPLICATION:\r\n" +
            "   Version      : {{ApplicationVersion}}\r\n" +
            "   Location     : {{ApplicationPath}}\r\n" +
            "   Command Line : {{CommandLine}}\r\n" +
            "   Current Path : {{CurrentDirectory}}\r\n" +
            "   OS Version   : {{WindowsVersion}}\r\n" +
            "   OS 64-Bit    : {{Is64BitWindows}}\r\n" +
            "   Culture      : {{CurrentCulture}}\r\n" +
            "   Working Set  : {{WorkingSet}}\r\n" +
            "   Framework    : {{FrameworkVersion}}\r\n" +
            "   CLR Version  : {{CLRVersion}}\r\n" +
            "   Running Time : {{RunningTime}}\r\n" +
            "\r\n" +
            " EXCEPTION:\r\n" +
            "   Type         : {{ExceptionType}}\r\n" +
            "   Message      : {{ExceptionMessage}}\r\n" +
            "   Source       : {{ExceptionSource}}\r\n" +
            "   Method       : {{ExceptionMethod}}\r\n" +
            "   HResult      : {{ExceptionHResult}}\r\n" +
            "\r\n" +
            " STACKTRACE:\r\n" +
            "<sxRun sxRepeat=\"line in ExceptionStackTrace\">{{line}}\r\n" +
            "</sxRun>";

        public DateTime ExceptionTime { get; set; }
        public long RunningTime { get; set; }
        public long WorkingSet { get; set; }
        public bool Is64BitWindows { get; set; }

        /// <summary>
        /// 替換掉段落中的註解參數，用於產生回報內容
        /// </summary>
        public string ToFormattedString() {
            Compiler compiler = new Compiler();
            compiler.AddKey("HashCode", HashCode);
            compiler.AddKey("ExceptionTime", ExceptionTime);
            compiler.AddKey("UserName", UserName);
            compiler.AddKey("WindowsUser", WindowsUser);
            compiler.AddKey("Organization", Organization);
            compiler.AddKey("UserEmail", UserEmail);
            compiler.AddKey("MachineName", MachineName);
            compiler.AddKey("UserComment", UserComment);
            compiler.AddKey("ApplicationVersion", ApplicationVersion);
            compiler.AddKey("ApplicationPath", ApplicationPath);
            compiler.AddKey("CommandLine", CommandLine);
            compiler.AddKey("CurrentDirectory", CurrentDirectory);
            compiler.AddKey("WindowsVersion", WindowsVersion);
            compiler.AddKey("Is64BitWindows", Is64BitWindows);
            compiler.AddKey("CurrentCulture", CurrentCulture);
            compiler.AddKey("WorkingSet", WorkingSet);
            compiler.AddKey("FrameworkVersion", FrameworkVersion);
            compiler.AddKey("CLRVersion", CLRVersion);
            compiler.AddKey("RunningTime", RunningTime);
            // Splitting with StringSplitOptions.None keeps empty entries. Where NewLine is "\r\n",
            // "a\r\nb\r\n" gives three items, the last one empty, and an empty StackTrace gives a
            // single blank line in the repeated block.
            String[] stackTrace = this.StackTrace.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
            compiler.AddKey("ExceptionStackTrace", stackTrace);
            // Only the first exception is reported. With an empty array, none of the five
            // Exception keys are added.
            if (this.Exceptions.Length > 0) {
                compiler.AddKey("ExceptionType", this.Exceptions[0].Type);
                compiler.AddKey("ExceptionMessage", this.Exceptions[0].Message);
                compiler.AddKey("ExceptionSource", this.Exceptions[0].Source);
                compiler.AddKey("ExceptionMethod", this.Exceptions[0].Method);
                // The X format prints the int's two's-complement bits in uppercase hexadecimal, so
                // 255 becomes 0xFF and -1 becomes 0xFFFFFFFF.
                compiler.AddKey("ExceptionHResult", String.Format("0x{0:X}", this.Exceptions[0].HResult));
            }
            return compiler.CompileString(CrashReportTemplate);
        }

        /// <summary>
        /// These defaults are empty rather than null. ToFormattedString calls StackTrace.Split and
        /// Exceptions.Length, so assigning null to either property makes it throw
        /// NullReferenceException.
        /// </summary>
        public string ApplicationPath { get; set; } = String.Empty;
        public string ApplicationVersion { get; set; } = String.Empty;
        public string CLRVersion { get; set; } = String.Empty;
        public string CommandLine { get; set; } = String.Empty;
        public string CurrentCulture { get; set; } = String.Empty;
        public string CurrentDirectory { get; set; } = String.Empty;
        public CrashExceptionInfo[] Exceptions { get; set; } = new CrashExceptionInfo[0];
        public string FrameworkVersion { get; set; } = String.Empty;
        public string HashCode { get; set; } = String.Empty;
        public string MachineName { get; set; } = String.Empty;
        public string Organization { get; set; } = String.Empty;
        public byte[] ScreenCaptureImage { get; set; } = new byte[0];
        public string StackTrace { get; set; } = String.Empty;
        public string ThreadName { get; set; } = String.Empty;
        public string UserComment { get; set; } = String.Empty;
        public string UserEmail { get; set; } = String.Empty;
        public string UserName { get; set; } = String.Empty;
        public string WindowsUser { get; set; } = String.Empty;
        public string WindowsVersion { get; set; } = String.Empty;
    }

    /// <summary>
    /// Value record for one exception. ToFormattedString reads Type, Message, Source, Method and
    /// HResult, and only from the first entry of CrashReport.Exceptions.
    /// </summary>
    public struct CrashExceptionInfo
    {
        public string Type;
        public string Message;
        public string Source;
        public string Method;
        public int HResult;
        public string StackTrace;
    }
}
