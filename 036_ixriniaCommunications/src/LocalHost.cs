/*
 * Emulates a host session by loading screens from files instead of talking to a remote system.
 * ConnectAsync picks a mode from the file extension: a ".nll" file is read as a list of screen
 * files (batch mode), while ".nl" or ".nljob" loads one screen. Each loaded screen is wrapped in a
 * queue entry and posted to a buffer that UpdatedAsync drains, and each result reports whether the
 * screen, the status area or both changed. SendKey steps through the batch list or, for a single
 * screen, toggles the Busy indicator. Disconnect completes the buffer, wakes pending waits with
 * cancellation and clears all file and screen state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.Utilities.Logging;
using LogCategory = ixrinia.Utilities.Logging.LogCategory;

namespace ixrinia.Communications
{
    public class LocalHost : Host, ILocalHost, IDisplayHost
    {
        /// <summary>
        /// Raised after each screen is loaded and posted, including when a batch step reloads the
        /// same file at either end of the list.
        /// </summary>
        public event NextScreenHandler NextScreen;
        public event BatchStartReachedHandler BatchStartReached;
        public event BatchEndReachedHandler BatchEndReached;

        private const int ScreenNotLoadedError = 12;

        /// <summary>
        /// Holds loaded screens until UpdatedAsync takes them; each SetScreen and each NONBUSY key
        /// in single-file mode posts one entry.
        /// </summary>
        private readonly BufferBlock<HostScreenDataQueueEntry> m_CurrentScreenBufferBlock
            = new BufferBlock<HostScreenDataQueueEntry>();
        /// <summary>
        /// Cancelled by Disconnect to wake callers waiting in UpdatedAsync; replaced afterwards so
        /// that later linked tokens do not start out cancelled.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();

        private readonly ILogger m_DataStreamLogger;

        public LocalHost(string fileName, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            m_DataStreamLogger = loggerFactory.CreateLogger(LogCategory.DataStream);
            m_SingleFileName = fileName;
            m_Cursor = 0;
            m_BatchMode = false;
            m_CurrentNllFileIndex = 0;
            Reset();
        }

        private void OpenFile()
        {
            const bool INVALIDNL = true;
            const bool VALIDNL = false;
            bool isNll;
            // The extension alone chooses the mode: ".nll" sets isNll and takes the batch path,
            // ".nl" or ".nljob" take the single-screen path, and any other name, including the
            // empty name left by Disconnect, throws before any state changes.
            if (m_SingleFileName.EndsWith(".nll", StringComparison.OrdinalIgnoreCase))
            {
                isNll = INVALIDNL;
            }
            else if (m_SingleFileName.EndsWith(".nl", StringComparison.OrdinalIgnoreCase) ||
                     m_SingleFileName.EndsWith(".nljob", StringComparison.OrdinalIgnoreCase))
            {
                isNll = VALIDNL;
            }
            else
            {
                throw new NewlookRuntimeException(string.Format(ResourceStrings.OPENFILEFAILED, m_SingleFileName));
            }

            // Leaves any earlier batch first; OpenBatchFile sets batch mode again when the new
            // file is a list.
            if (m_BatchMode)
            {
                m_BatchFileName = string.Empty;
                m_BatchMode = false;
            }

            var fileName = m_SingleFileName;
            fileName = fileName.Trim();

            // The trimmed name is only passed through RelativeToAbsolute when it does not exist as
            // given, and nothing checks that the converted path exists.
            if (!File.Exists(fileName))
            {
                fileName = fileName.RelativeToAbsolute();
            }

            if (isNll)
            {
                OpenBatchFile(fileName);
            }
            else
            {
                OpenSingleFile(fileName);
            }
        }

        /// <summary>
        /// The file is loaded synchronously, so open and parse errors are thrown straight from this
        /// call instead of through the returned task; no security details are produced.
        /// </summary>
        public override Task<SecurityDetails> ConnectAsync(CancellationToken ct)
        {
            OpenFile();
            return Task.FromResult<SecurityDetails>(null);
        }

        public virtual IDisposable BeginSendScope()
        {
            return new NullScope();
        }

        /// <summary>
        /// Waits for the next posted screen entry and reports what it changed. The linked source
        /// lets either the caller's token or Disconnect end the wait. Status is taken from the
        /// entry with Busy cleared, and the Status setter then rebuilds m_CurrentScreenEntry as "PS
        /// not changed", so the branches below test the received local entry, not the field. A
        /// PS-only change gives PSUPDATED, and every other case gives OIAUPDATED, even when neither
        /// part changed.
        /// </summary>
        public async Task<HostDataStreamUpdate> UpdatedAsync(CancellationToken cancellationToken)
        {
            using (var linkedCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken, m_CancellationTokenSource.Token))
            {
                if (linkedCancellationToken.IsCancellationRequested)
                {
                    // The exception carries the caller's token even when the cancellation came
                    // from Disconnect.
                    throw new OperationCanceledException(cancellationToken);
                }
                var currentEntry =
                    await m_CurrentScreenBufferBlock.ReceiveAsync(linkedCancellationToken.Token)
                                                    .ConfigureAwait(false);
                m_CurrentScreenEntry = currentEntry;

                Status = m_CurrentScreenEntry.Value.ScreenData.Status & ~StatusIndicators.Busy;

                if (currentEntry.PsState == PsState.Changed && currentEntry.OiaState == OiaState.Changed)
                {
                    return new HostDataStreamUpdate(WhatsUpdated.BOTHUPDATED, Status);
                }
                else if (currentEntry.PsState == PsState.Changed)
                {
                    return new HostDataStreamUpdate(WhatsUpdated.PSUPDATED, Status);
                }

                return new HostDataStreamUpdate(WhatsUpdated.OIAUPDATED, Status);
            }
        }

        /// <summary>
        /// Like Rows, PS, HostPage, ScreenData and HomePosition, this throws HostException with
        /// ScreenNotLoadedError until a screen has been loaded, and again after Disconnect.
        /// </summary>
        public int Columns
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(ScreenNotLoadedError);
                }
                return m_CurrentScreenEntry.Value.ScreenData.PS.Columns;
            }
        }

        public int Rows
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(ScreenNotLoadedError);
                }
                return m_CurrentScreenEntry.Value.ScreenData.PS.Rows;
            }
        }

        public virtual bool NonBusyKeySent => false;

        public uint[] PS
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(ScreenNotLoadedError);
                }
                return m_CurrentScreenEntry.Value.ScreenData.PS.Attributes;
            }
        }

        public override short HostPage
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(ScreenNotLoadedError);
                }
                return m_CurrentScreenEntry.Value.ScreenData.RegionInfo.HostCodePage;
            }
        }

        /// <summary>
        /// Keys beginning with '@' are logged here, while SendString logs the other text. Keys that
        /// KeyTable does not map to an AID key are dropped, so ordinary characters never change the
        /// screen. In batch mode F10 steps back one file and any other AID key steps forward one
        /// file. At either end the matching boundary event is raised, the index stays put and the
        /// current file is reloaded. For example, with three files at index 2, Enter raises
        /// BatchEndReached and posts the third screen again.
        /// </summary>
        public void SendKey(string key)
        {
            if (key.Length > 0 && key[0] == '@')
            {
                m_DataStreamLogger.Info("--- Sending Key \"{0}\"", key);
            }

            var virtualKey = KeyTable.Instance[key];

            if (!virtualKey.IsAidKey())
            {
                return;
            }

            if (m_BatchMode)
            {
                if (virtualKey == VirtualKey.NONBUSY)
                {
                    return;
                }
                else if (VirtualKey.F10 == virtualKey)
                {
                    if (m_CurrentNllFileIndex != 0)
                    {
                        m_CurrentNllFileIndex--;
                        m_CurrentScreenFileName = m_NllFileList[m_CurrentNllFileIndex];
                    }
                    else
                    {
                        OnBatchStartReached();
                    }
                }
                else
                {
                    if (m_CurrentNllFileIndex + 1 < m_NllFileList.Count)
                    {
                        m_CurrentNllFileIndex++;
                        m_CurrentScreenFileName = m_NllFileList[m_CurrentNllFileIndex];
                    }
                    else
                    {
                        OnBatchEndReached();
                    }
                }
                OpenSingleFile(m_CurrentScreenFileName);
            }
            else
            {
                // In single-file mode only the Busy indicator changes. NONBUSY clears it and posts
                // a status-only entry, using empty screen data if nothing is loaded. Any other AID
                // key sets Busy and posts nothing, so a pending UpdatedAsync keeps waiting.
                if (virtualKey == VirtualKey.NONBUSY)
                {
                    Status &= ~StatusIndicators.Busy;
                    m_CurrentScreenBufferBlock.Post(
                        new HostScreenDataQueueEntry(
                            m_CurrentScreenEntry != null ? m_CurrentScreenEntry.Value.ScreenData : new HostScreenData(),
                            PsState.NotChanged, OiaState.Changed, StatusIndicators.None));
                }
                else
                {
                    Status |= StatusIndicators.Busy;
                }
            }
        }

        public void SendString(string data, bool writeDataToTrace)
        {
            // Each piece produced by EnumerateSendString goes through SendKey, so only pieces that
            // map to AID keys have an effect; when a piece's start flag is set, "@@" is sent right
            // after it. With writeDataToTrace false, the log records only that hidden data was
            // sent.
            foreach (var (text, index, start) in DisplayRemoteHost.EnumerateSendString(data))
            {
                if (writeDataToTrace)
                {
                    m_DataStreamLogger.Info("--- Sending \"{0}\"", text);
                }
                else
                {
                    m_DataStreamLogger.Info("--- Sending hidden data");
                }
                SendKey(text);

                if (start)
                {
                    SendKey("@@");
                }
            }
        }

        public int Cursor
        {
            get { return m_Cursor; }
            // Logs only real changes, with the current screen size (24 by 80 before a screen is
            // loaded) passed next to the new position.
            set
            {
                if (value != m_Cursor)
                {
                    var (rows, columns) = GetCurrentScreenSize();
                    m_DataStreamLogger.DebugCursor(value, rows, columns);
                    m_Cursor = value;
                }
            }
        }

        public RegionInfo RegionInfo
        {
            // Unlike the other screen properties, this returns a new default RegionInfo instead of
            // throwing when no screen is loaded.
            get { return m_CurrentScreenEntry?.ScreenData.RegionInfo ?? new RegionInfo(); }
        }

        public HostScreenData ScreenData
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(ScreenNotLoadedError);
                }
                return m_CurrentScreenEntry.Value.ScreenData;
            }
        }

        /// <summary>
        /// Completing the buffer comes first so that no more entries are accepted, and cancelling
        /// then releases any UpdatedAsync still waiting. The file name is cleared last, so a later
        /// ConnectAsync without a new name throws OPENFILEFAILED.
        /// </summary>
        public override void Disconnect()
        {
            m_CurrentScreenBufferBlock.Complete();
            m_CancellationTokenSource.Cancel();
            m_CancellationTokenSource = new CancellationTokenSource();
            Reset();
            m_SingleFileName = string.Empty;
        }

        public void ClearUpdate()
        {
        }

        public int HomePosition
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(ScreenNotLoadedError);
                }
                return m_CurrentScreenEntry.Value.ScreenData.HomeCursor;
            }
        }

        public virtual string BatchFile => m_BatchFileName;

        /// <summary>
        /// This is a zero-based position in the batch list and stays 0 outside batch mode.
        /// </summary>
        public virtual int BatchFileIndex => m_CurrentNllFileIndex;

        public virtual int BatchFileCount => m_NllFileList.Count;

        public virtual string ScreenFile => m_CurrentScreenFileName;

        /// <summary>
        /// The screen is posted before NextScreen fires, so handlers can already read the new
        /// screen through ScreenData and the size properties.
        /// </summary>
        private void GotoNextScreen(string filename)
        {
            var screenData = CreateFromFile(filename);
            SetScreen(screenData);
            OnNextScreen();
        }

        /// <summary>
        /// Override this to supply screen data from somewhere other than
        /// HostScreenData.LoadFromFile.
        /// </summary>
        protected virtual HostScreenData CreateFromFile(string filename)
        {
            return HostScreenData.LoadFromFile(filename);
        }

        /// <summary>
        /// Returns to the state before any file is opened, with no screen, no batch and an empty
        /// list, so BatchFileCount reads 0. The entry is already null when Status is assigned, so
        /// that assignment rebuilds no entry.
        /// </summary>
        private void Reset()
        {
            m_Cursor = 0;
            m_BatchMode = false;
            m_CurrentScreenEntry = null;
            m_CurrentScreenFileName = string.Empty;
            m_BatchFileName = string.Empty;
            m_NllFileList = new List<string>(0);
            m_CurrentNllFileIndex = 0;
            Status &= ~StatusIndicators.Unloaded;
        }

        /// <summary>
        /// Batch mode and Busy are set before the list is parsed, and the first listed screen is
        /// then loaded. A list without usable lines throws BatchFileEmpty, and invalid entries
        /// throw from ExtractScreens.
        /// </summary>
        private void OpenBatchFile(string batchFilename)
        {
            // Switches to the RelativeToAbsolute form only when that form exists; otherwise the
            // name is kept as given.
            if (!File.Exists(batchFilename))
            {
                var absolutePath = batchFilename.RelativeToAbsolute();
                if (File.Exists(absolutePath))
                {
                    batchFilename = absolutePath;
                }
            }
            m_BatchFileName = batchFilename;
            m_BatchMode = true;
            Status |= StatusIndicators.Busy;
            // Extract the file content
            m_NllFileList = ExtractScreens(batchFilename);

            if (m_NllFileList.Count > 0)
            {
                OpenSingleFile(m_NllFileList[0]);
            }
            else
            {
                throw new NewlookRuntimeException(string.Format(ResourceStrings.BatchFileEmpty, batchFilename));
            }
        }

        private void OpenSingleFile(string filename)
        {
            m_CurrentScreenFileName = filename;
            // Busy is raised before loading; SetScreen then builds a new entry whose busy flag
            // comes from the loaded screen's own status.
            Status |= StatusIndicators.Busy;
            GotoNextScreen(m_CurrentScreenFileName);
        }

        /// <summary>
        /// The new entry marks both the screen and the status area as changed and is posted for
        /// UpdatedAsync. The field is set before Cursor is assigned, so the cursor log uses the new
        /// screen's size.
        /// </summary>
        private void SetScreen(HostScreenData screenData)
        {
            m_CurrentScreenEntry = new HostScreenDataQueueEntry(screenData,
                                                                PsState.Changed, OiaState.Changed,
                                                                screenData.Status.IsBusy() ? StatusIndicators.Busy : StatusIndicators.None);
            m_CurrentScreenBufferBlock.Post(m_CurrentScreenEntry.Value);
            Cursor = screenData.Cursor;
        }

        /// <summary>
        /// Parse a batch file into a file list
        /// </summary>
        /// <param name="batchFilePath">path to the batch file</param>
        private static List<string> ExtractScreens(string batchFilePath)
        {
            // Blank lines and lines that are only whitespace are skipped, and trailing whitespace
            // is trimmed. Each remaining line must exist either as written or relative to the
            // batch file's directory; otherwise the batch path and the entry are reported in the
            // error. Errors already of type NewlookRuntimeException pass through unchanged, and
            // any other failure, such as an unreadable file, is wrapped as OPENFILEFAILED with the
            // original exception as inner.
            try
            {
                List<string> nllFileList = new List<string>();

                using (var sr = new StreamReader(batchFilePath))
                {
                    string singleFile = null;
                    while ((singleFile = sr.ReadLine()) != null)
                    {
                        var newlinePos = singleFile.IndexOf('\n');

                        if (newlinePos >= 0)
                        {
                            singleFile = singleFile.Substring(0, newlinePos - 1);
                        }

                        singleFile = singleFile.TrimEnd();

                        if (!string.IsNullOrEmpty(singleFile))
                        {
                            if (!File.Exists(singleFile)
                                && !ResolveFilePath(batchFilePath, ref singleFile))
                            {
                                throw new NewlookRuntimeException(
                                    string.Format(
                                        ResourceStrings.BatchFileContainsInvalidEntry,
                                        batchFilePath, singleFile));
                            }
                            nllFileList.Add(singleFile);
                        }
                    }
                }
                return nllFileList;
            }
            catch (NewlookRuntimeException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NewlookRuntimeException(string.Format(ResourceStrings.OPENFILEFAILED, batchFilePath), e);
            }
        }

        /// <summary>
        /// Tries the entry relative to the batch file's folder and, on success, rewrites singleFile
        /// in place. For example, batch "C:\jobs\a.nll" with entry "s1.nl" yields "C:\jobs\s1.nl".
        /// If the combined path is not found, its GetFullPath form is tried. A batch path with no
        /// directory part returns false at once.
        /// </summary>
        private static bool ResolveFilePath(string batchFilePath, ref string singleFile)
        {
            var directoryName = Path.GetDirectoryName(batchFilePath);
            if (string.IsNullOrWhiteSpace(directoryName))
            {
                return false;
            }

            var path = Path.Combine(directoryName, singleFile);
            if (!File.Exists(path))
            {
                var fullPath = Path.GetFullPath(path);
                if (!File.Exists(fullPath))
                {
                    return false;
                }

                singleFile = fullPath;
            }
            else
            {
                singleFile = path;
            }

            return true;
        }

        public override StatusIndicators Status
        {
            // Every status change while a screen is loaded rebuilds the current entry as a
            // status-only change, with Busy taken from the new value. The rebuilt entry is not
            // posted, so waiting readers see nothing until the next post.
            protected set
            {
                base.Status = value;
                if (m_CurrentScreenEntry != null)
                {
                    m_CurrentScreenEntry = new HostScreenDataQueueEntry(m_CurrentScreenEntry.Value.ScreenData,
                        PsState.NotChanged, OiaState.Changed,
                        value.IsBusy() ? StatusIndicators.Busy : StatusIndicators.None);
                }
            }
        }

        protected virtual void OnNextScreen()
        {
            NextScreen?.Invoke();
        }

        protected virtual void OnBatchStartReached()
        {
            BatchStartReached?.Invoke();
        }

        protected virtual void OnBatchEndReached()
        {
            BatchEndReached?.Invoke();
        }

        private (int rows, int columns) GetCurrentScreenSize()
        {
            if (m_CurrentScreenEntry == null)
            {
                // Used as a fallback for the cursor log when no screen is loaded.
                return (24, 80);
            }
            else
            {
                return (m_CurrentScreenEntry.Value.ScreenData.PS.Rows, m_CurrentScreenEntry.Value.ScreenData.PS.Columns);
            }
        }

        /// <summary>
        /// Returned by BeginSendScope; disposing it does nothing.
        /// </summary>
        private class NullScope : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private int m_Cursor;
        /// <summary>
        /// Null means no screen is loaded, and the screen properties throw in that state.
        /// </summary>
        private HostScreenDataQueueEntry? m_CurrentScreenEntry;
        private bool m_BatchMode;
        private string m_BatchFileName;
        private string m_SingleFileName;
        private int m_CurrentNllFileIndex;
        /// <summary>
        /// The screen files read from the batch file, in file order; m_CurrentNllFileIndex indexes
        /// into this list.
        /// </summary>
        private List<string> m_NllFileList;
        private string m_CurrentScreenFileName;
    }
}
