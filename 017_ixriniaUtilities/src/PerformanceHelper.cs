/*
 * Times each stage of a screen round trip with one shared static stopwatch and logs a per-screen
 * breakdown. Callers are expected to call StartingSending, FinishedSending, ReceivedScreen,
 * FinishedRecognition, FinishedCreation, FinishedLayout, FinishedProcessScreen, FinishedRendering
 * and InputReady in that order. Each stage reads the elapsed time into its own property and
 * restarts the watch, so every value is the time since the previous call. InputReady adds the
 * stage times to running totals, logs values, percentages and averages, then restarts the watch so
 * the user's idle time is caught by the next StartingSending. Totals are cleared whenever
 * FinishedRecognition sees a different screen id.
 */
namespace ixrinia.Utilities
{
    using System;
    using System.Diagnostics;

    using ixrinia.Utilities.Logging;

    /// <summary>
    /// Utility class to track performance of the host integration.
    /// </summary>
    public static class PerformanceHelper
    {
        /// <summary>
        /// Time from the restart at the end of InputReady until the user began sending;
        /// TimeSpan.MinValue marks that no such interval was measured.
        /// </summary>
        private static TimeSpan InputTime { get; set; }

        private static TimeSpan SendTime { get; set; }

        private static TimeSpan HostTime { get; set; }

        private static TimeSpan RecognitionTime { get; set; }

        private static TimeSpan CreationTime { get; set; }

        private static TimeSpan LayoutTime { get; set; }

        private static TimeSpan ProcessScreenTime { get; set; }

        private static TimeSpan RenderTime { get; set; }

        private static TimeSpan ReadyTime { get; set; }

        /// <summary>
        /// Running sums in milliseconds since the last ResetTotals; InputReady divides each by
        /// TotalScreens to get its average.
        /// </summary>
        private static double TotalSendTime { get; set; }

        private static double TotalHostTime { get; set; }

        private static double TotalRecognitionTime { get; set; }

        private static double TotalCreationTime { get; set; }

        private static double TotalLayoutTime { get; set; }

        private static double TotalProcessScreenTime { get; set; }

        private static double TotalRenderTime { get; set; }

        private static double TotalReadyTime { get; set; }

        private static int TotalScreens { get; set; }

        /// <summary>
        /// Compared in FinishedRecognition to detect a new screen; it starts as null, so the first
        /// non-null id seen clears the totals.
        /// </summary>
        private static string LastScreenIDName { get; set; }

        private static string LastScreenTitle { get; set; }

        /// <summary>
        /// The only timer; each stage's reading is only meaningful if the previous stage call
        /// restarted it.
        /// </summary>
        private static readonly Stopwatch s_StopWatch;
        private static readonly ILogger s_Logger;

        /// <summary>
        /// Initializes the <see cref="PerformanceHelper"/> class.
        /// </summary>
        static PerformanceHelper()
        {
            s_StopWatch = new Stopwatch();
            // Created once, so every report goes to the same Performance-category logger.
            s_Logger = DebugSingleton.LoggerFactory.CreateLogger(LogCategory.Performance);
        }

        /// <summary>
        /// The user started sending input.
        /// </summary>
        public static void StartingSending()
        {
            // When the category is disabled the method returns before touching the stopwatch, so
            // stage values keep whatever they held from the last enabled run.
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            // if the stop watch is running, we know the user entered input before the
            // last screen finished processing
            if (s_StopWatch.IsRunning)
            {
                InputTime = s_StopWatch.Elapsed;
                s_StopWatch.Stop();
            }
            else
            {
                // Sentinel checked in InputReady to leave out the User input line, e.g. on the
                // very first screen when nothing has started the watch yet.
                InputTime = TimeSpan.MinValue;
            }

            // Reset before Start so the send stage is counted from zero rather than added to the
            // idle time just recorded.
            s_StopWatch.Reset();
            s_StopWatch.Start();
        }

        /// <summary>
        /// The host finished sending input.
        /// </summary>
        public static void FinishedSending()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            SendTime = s_StopWatch.Elapsed;
            // Restart is Reset plus Start, so the host stage that ReceivedScreen reads is measured
            // from this point.
            s_StopWatch.Restart();
        }

        /// <summary>
        /// The host received a new screen.
        /// </summary>
        public static void ReceivedScreen()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            HostTime = s_StopWatch.Elapsed;
            s_StopWatch.Restart();
        }

        /// <summary>
        /// Completed recognition of the current screen.
        /// </summary>
        public static void FinishedRecognition(string screenIdName, string title)
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            RecognitionTime = s_StopWatch.Elapsed;
            s_StopWatch.Restart();

            // first time check
            // do it here to avoid executing that code when logging doesn't happen
            if (screenIdName != LastScreenIDName)
            {
                LastScreenIDName = screenIdName;
                // Averages therefore cover only consecutive screens with the same id: for ids A,
                // A, B the totals are cleared when B is recognised, and B's report shows an
                // average over one screen.
                ResetTotals();
            }

            // The title is refreshed on every call, even when the id is unchanged, so the report
            // shows the latest one.
            LastScreenTitle = title;
        }

        /// <summary>
        /// The host created the corresponding interface.
        /// </summary>
        public static void FinishedCreation()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            CreationTime = s_StopWatch.Elapsed;
            s_StopWatch.Restart();
        }

        /// <summary>
        /// The host finished adjusting the layout.
        /// </summary>
        public static void FinishedLayout()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            LayoutTime = s_StopWatch.Elapsed;
            s_StopWatch.Restart();
        }

        /// <summary>
        /// The host finished processing the new screen ie OCX events.
        /// </summary>
        public static void FinishedProcessScreen()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            ProcessScreenTime = s_StopWatch.Elapsed;
            s_StopWatch.Restart();
        }

        /// <summary>
        /// The host finished rendering the new screen.
        /// </summary>
        public static void FinishedRendering()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            RenderTime = s_StopWatch.Elapsed;
            s_StopWatch.Restart();
        }

        /// <summary>
        /// The host is ready for input
        /// </summary>
        public static void InputReady()
        {
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            // The watch is not restarted here; it keeps running until the Restart at the end of
            // this method, after the report is logged.
            ReadyTime = s_StopWatch.Elapsed;

            // Incremented before the divisions, so TotalScreens is at least 1 when the averages
            // are computed.
            TotalScreens++;
            TotalSendTime += SendTime.TotalMilliseconds;
            TotalHostTime += HostTime.TotalMilliseconds;
            TotalRecognitionTime += RecognitionTime.TotalMilliseconds;
            TotalCreationTime += CreationTime.TotalMilliseconds;
            TotalLayoutTime += LayoutTime.TotalMilliseconds;
            TotalProcessScreenTime += ProcessScreenTime.TotalMilliseconds;
            TotalRenderTime += RenderTime.TotalMilliseconds;
            TotalReadyTime += ReadyTime.TotalMilliseconds;

            double avgSendTime = TotalSendTime / TotalScreens;
            double avgHostTime = TotalHostTime / TotalScreens;
            double avgRecognitionTime = TotalRecognitionTime / TotalScreens;
            double avgCreationTime = TotalCreationTime / TotalScreens;
            double avgLayoutTime = TotalLayoutTime / TotalScreens;
            double avgProcessScreenTime = TotalProcessScreenTime / TotalScreens;
            double avgRenderTime = TotalRenderTime / TotalScreens;
            double avgReadyTime = TotalReadyTime / TotalScreens;

            // The per-screen total adds the eight stages but not InputTime, which is reported
            // separately as outside the total.
            double totalTime = SendTime.TotalMilliseconds + HostTime.TotalMilliseconds + RecognitionTime.TotalMilliseconds
                               + CreationTime.TotalMilliseconds + LayoutTime.TotalMilliseconds
                               + ProcessScreenTime.TotalMilliseconds + RenderTime.TotalMilliseconds
                               + ReadyTime.TotalMilliseconds;
            double avgTotalTime = (TotalSendTime + TotalHostTime + TotalRecognitionTime + TotalCreationTime + TotalLayoutTime
                                   + TotalProcessScreenTime + TotalRenderTime + TotalReadyTime) / TotalScreens;

            // calculate percentages
            var sendPercentage = (int)(SendTime.TotalMilliseconds * 100 / totalTime);
            var hostPercentage = (int)(HostTime.TotalMilliseconds * 100 / totalTime);
            var recognitionPercentage = (int)(RecognitionTime.TotalMilliseconds * 100 / totalTime);
            var creationPercentage = (int)(CreationTime.TotalMilliseconds * 100 / totalTime);
            var layoutPercentage = (int)(LayoutTime.TotalMilliseconds * 100 / totalTime);
            var processScreenPercentage = (int)(ProcessScreenTime.TotalMilliseconds * 100 / totalTime);
            var renderPercentage = (int)(RenderTime.TotalMilliseconds * 100 / totalTime);
            var readyPercentage = (int)(ReadyTime.TotalMilliseconds * 100 / totalTime);

            // Falls back to a fixed label when recognition supplied no title or was never reached.
            string title = string.IsNullOrEmpty(LastScreenTitle) ? "no title" : LastScreenTitle;

            s_Logger.Info($"=== Screen performance [{title}] ===");

            if (InputTime != TimeSpan.MinValue)
            {
                // The ",-7" alignment left-aligns the "NNms" text in a field seven characters
                // wide, e.g. "42ms" becomes "42ms" followed by three spaces, so the following
                // columns line up.
                s_Logger.Info($"    User input:    {((int)InputTime.TotalMilliseconds) + "ms",-7} (not in total)");
            }

            s_Logger.Info($"    Sending:       {((int)SendTime.TotalMilliseconds) + "ms",-7} ({sendPercentage}% - avg: {(int)avgSendTime}ms)");
            s_Logger.Info($"    Host:          {((int)HostTime.TotalMilliseconds) + "ms",-7} ({hostPercentage}% - avg: {(int)avgHostTime}ms)");
            s_Logger.Info($"    Recognition:   {((int)RecognitionTime.TotalMilliseconds) + "ms",-7} ({recognitionPercentage}% - avg: {(int)avgRecognitionTime}ms)");
            s_Logger.Info($"    Creation:      {((int)CreationTime.TotalMilliseconds) + "ms",-7} ({creationPercentage}% - avg: {(int)avgCreationTime}ms)");
            s_Logger.Info($"    Layout:        {((int)LayoutTime.TotalMilliseconds) + "ms",-7} ({layoutPercentage}% - avg: {(int)avgLayoutTime}ms)");
            s_Logger.Info($"    ProcessScreen: {((int)ProcessScreenTime.TotalMilliseconds) + "ms",-7} ({processScreenPercentage}% - avg: {(int)avgProcessScreenTime}ms)");
            s_Logger.Info($"    Rendering:     {((int)RenderTime.TotalMilliseconds) + "ms",-7} ({renderPercentage}% - avg: {(int)avgRenderTime}ms)");
            s_Logger.Info($"    Input ready:   {((int)ReadyTime.TotalMilliseconds) + "ms",-7} ({readyPercentage}% - avg: {(int)avgReadyTime}ms)");
            s_Logger.Info($"    Total:         {((int)totalTime) + "ms",-7} (avg: {(int)avgTotalTime}ms)");

            // Leaves the watch running from the moment input is ready, so the next StartingSending
            // sees IsRunning and records the user's input time.
            s_StopWatch.Restart();
        }

        /// <summary>
        /// Dequeued a processed keystroke.
        /// </summary>
        public static void KeystrokeDequeued()
        {
            // Unlike the stage methods this has no logging-enabled check, and it restarts the
            // shared watch, so calling it between stages moves the starting point of whichever
            // stage is read next.
            TimeSpan time = s_StopWatch.Elapsed;
            s_StopWatch.Restart();

            s_Logger.Info($"      Waited {(int)time.TotalMilliseconds}ms to dequeue keystroke");
        }

        /// <summary>
        /// Resets the totals.
        /// </summary>
        public static void ResetTotals()
        {
            // With the category disabled the totals are left as they are and keep adding up once
            // logging is turned back on.
            if (!DebugSingleton.IsLogCategoryEnabled(LogCategory.Performance, LogLevel.Information))
            {
                return;
            }

            TotalScreens = 0;
            TotalSendTime = 0;
            TotalHostTime = 0;
            TotalRecognitionTime = 0;
            TotalCreationTime = 0;
            TotalLayoutTime = 0;
            TotalProcessScreenTime = 0;
            TotalRenderTime = 0;
            TotalReadyTime = 0;
        }
    }
}
