/*
 * Works out once which thread of the process started first and keeps its id as the main thread id.
 * FormatMessage then puts a time stamp in front of log text, followed by the thread id marked M
 * for that thread or W for any other.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ixrinia.Utilities
{
    public static class MainThread
    {
        #region Public Properties

        /// <summary>
        /// Gets the Thread Id of GUI Thread.
        /// </summary>
        public static int MainThreadId { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, on first use of the class, so MainThreadId is fixed from the threads alive at
        /// that moment.
        /// </summary>
        static MainThread()
        {
            MainThreadId = GetMainThreadId();
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Gets the main thread identifier.
        /// </summary>
        /// <returns>main thread Id</returns>
        private static int GetMainThreadId()
        {
            // Stays -1 if no thread start time could be read.
            var retval = -1;

            try
            {
                var currentProcess = Process.GetCurrentProcess();
                // Any thread started earlier than the current lowest time replaces it; with
                // threads started at 10:00:01 and 10:00:00, the second one is kept.
                var mainThreadStart = System.DateTime.Now;
                foreach (ProcessThread thread in currentProcess.Threads)
                {
                    // If reading one thread fails, it is skipped and the scan goes on.
                    try
                    {
                        if (thread.StartTime < mainThreadStart)
                        {
                            mainThreadStart = thread.StartTime;
                            retval = thread.Id;
                        }
                    }
                    catch (Exception )
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return retval;
        }

        private static string PrintThreadId(int threadId)
        {
            // Ids are compared as numbers, so the caller must pass the same kind of id that
            // ProcessThread.Id reports.
            var threadCode = MainThreadId == threadId ? 'M' : 'W';

            return $"{threadCode}({threadId})";
        }

        #endregion

        #region Public Methods
        
        public static string FormatMessage(string message)
        {
#pragma warning disable CS0618
            return FormatMessage(DateTime.Now, AppDomain.GetCurrentThreadId(), message);
#pragma warning restore CS0618
        }

        public static string FormatMessage(DateTime dateTime, int threadId, string message)
        {
            // For 9:05:03.007 on main thread 42, the result is "[09:05:03.007] M(42) text".
            return string.Format("[{0:00}:{1:00}:{2:00}.{3:000}] {4}", dateTime.Hour, dateTime.Minute,
                                           dateTime.Second, dateTime.Millisecond, PrintThreadId(threadId)) + " " + message;
        }

        #endregion
    }
}
