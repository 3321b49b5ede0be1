/*
 * Replays recorded host screens from local files in place of a live session. ConnectAsync opens
 * the named file: a .nll name is read as a list of screen files (batch mode), a .nl or .nljob name
 * is loaded as one screen, and any other extension throws. Each loaded screen becomes
 * m_CurrentScreenEntry, which the screen properties read. It is also posted to a buffer block that
 * UpdatedAsync awaits, so consumers receive screens in posting order. SendKey steps through the
 * batch list or, for a single file, only changes the Busy status. Disconnect completes the block,
 * cancels waiting readers and clears all state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public class LocalHost : Host, ILocalHost, IDisplayHost
    {
        #region Private variables

        /// <summary>
        /// Cursor offset copied from the last loaded screen; the Cursor setter ignores writes, so
        /// only SetScreen, Reset and the constructor change it.
        /// </summary>
        int m_Cursor;
        /// <summary>
        /// Screen most recently loaded or received; null until the first screen loads and again
        /// after Reset, which is what makes the screen properties throw NotConnected. Because the
        /// entry type is a struct, replacing this field (as the Status setter does) leaves entries
        /// already queued untouched.
        /// </summary>
        HostScreenDataQueueEntry? m_CurrentScreenEntry;

        /// <summary>
        /// Unbounded queue between the producers (SetScreen and the SYSREQ branch of SendKey) and
        /// the consumer UpdatedAsync. It is readonly and Disconnect completes it.
        /// </summary>
        readonly System.Threading.Tasks.Dataflow.BufferBlock<HostScreenDataQueueEntry> m_CurrentScreenBufferBlock = new();
        bool m_BatchMode;
        /// <summary>
        /// Path of the .nll list after resolution; empty outside batch mode.
        /// </summary>
        string m_BatchFileName;
        string m_SingleFileName;
        /// <summary>
        /// Zero-based position in m_NllFileList of the screen shown in batch mode; SendKey only
        /// moves it when a neighbouring entry exists, so it stays within 0..Count-1.
        /// </summary>
        int m_CurrentNllFileIndex;
        List<string> m_NllFileList;
        string m_CurrentScreenFileName;
        /// <summary>
        /// Internal cancellation linked into every UpdatedAsync wait; Disconnect cancels it and
        /// swaps in a fresh source so later waits start uncancelled.
        /// </summary>
        CancellationTokenSource m_CancellationTokenSource = new();

        #endregion Private variables

        #region Events

        public event NextScreenHandler? NextScreen;

        public event BatchStartReachedHandler? BatchStartReached;

        public event BatchEndReachedHandler? BatchEndReached;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Only records the file name and clears state; nothing is read until ConnectAsync calls
        /// OpenFile, so a bad name surfaces there.
        /// </summary>
        public LocalHost(string fileName, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            m_SingleFileName = fileName;

            m_Cursor = 0;

            m_BatchMode = false;

            m_CurrentNllFileIndex = 0;

            // Reset reassigns the fields set above and also clears the Busy, Connected and
            // ProceedToTopHint status bits.
            Reset();
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Chooses the mode from the extension, ignoring case, before touching the disk, then
        /// resolves the path and loads. Example: "main.NLL" selects batch mode, while "login.txt"
        /// throws OPENFILEFAILED.
        /// </summary>
        void OpenFile()
        {
            var batch_mode = false;

            if (m_SingleFileName.EndsWith(".nll", StringComparison.OrdinalIgnoreCase))
            {
                batch_mode = true;
            }
            else if (m_SingleFileName.EndsWith(".nl", StringComparison.OrdinalIgnoreCase) ||
                     m_SingleFileName.EndsWith(".nljob", StringComparison.OrdinalIgnoreCase))
            {
                batch_mode = false;
            }
            else
            {
                throw new NewlookRuntimeException(
                    string.Format(ResourceStrings.OPENFILEFAILED, m_SingleFileName));
            }

            // Drops batch state left from an earlier open so BatchFile no longer names the old
            // list; OpenBatchFile sets both values again when needed.
            if (m_BatchMode)
            {
                m_BatchFileName = string.Empty;

                m_BatchMode = false;
            }

            var fileName = m_SingleFileName;
            // Spaces are trimmed only from the path used to open; the extension test above sees
            // the untrimmed name.
            fileName = fileName.Trim();
            // A name not found as given is mapped through DataPathResolver; the mapped path is not
            // checked here, so a missing file fails later when it is read.
            if (!File.Exists(fileName))
            {
                fileName = DataPathResolver.RelativeToAbsolute(fileName);
            }

            if (batch_mode)
            {
                OpenBatchFile(fileName);
            }
            else
            {
                OpenSingleFile(fileName);
            }
        }
        #endregion

        #region Implementation of the Host interface (the overrides)

        /// <summary>
        /// Runs synchronously, so an exception from OpenFile reaches the caller directly instead of
        /// being stored in the returned task. File playback has no security details, so the result
        /// is always null.
        /// </summary>
        public override Task<SecurityDetails?> ConnectAsync(CancellationToken c)
        {
            OpenFile();
            return Task.FromResult((SecurityDetails?)null);
        }

        /// <summary>
        /// Returns a scope whose Dispose does nothing.
        /// </summary>
        public virtual IDisposable BeginSendScope()
        {
            return new NullScope();
        }

        /// <summary>
        /// Waits for the next queued screen entry, makes it current and maps its change flags to a
        /// WhatsUpdated value. Cancelling either the caller's token or the internal source (through
        /// Disconnect) ends the wait.
        /// </summary>
        public override async Task<WhatsUpdated> UpdatedAsync(CancellationToken cancellationToken)
        {
            using var linkedCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, m_CancellationTokenSource.Token);
            {
                // The exception carries the caller's token even when the internal source caused
                // the cancellation.
                if (linkedCancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
                // Suspends until SetScreen or SendKey posts an entry; entries are taken in posting
                // order.
                var screenEntry = await m_CurrentScreenBufferBlock.ReceiveAsync(linkedCancellationToken.Token).ConfigureAwait(false);

                m_CurrentScreenEntry = screenEntry;

                // The Busy bit is cleared on delivery. Assigning Status runs the overriding
                // setter, which replaces m_CurrentScreenEntry with a PS-unchanged copy, so the
                // flags below are read from the local screenEntry instead.
                Status = m_CurrentScreenEntry.Value.ScreenData.Status & ~StatusIndicators.Busy;

                // Both changed gives BOTHUPDATED, only PS gives PSUPDATED, and anything else gives
                // OIAUPDATED, including neither changed. Example: the entry posted for SYSREQ (PS
                // NotChanged, OIA Changed) yields OIAUPDATED.
                if (screenEntry.PsState == PsState.Changed &&
                    screenEntry.OiaState == OiaState.Changed)
                {
                    return WhatsUpdated.BOTHUPDATED;
                }
                else if (screenEntry.PsState == PsState.Changed)
                {
                    return WhatsUpdated.PSUPDATED;
                }
                else
                {
                    return WhatsUpdated.OIAUPDATED;
                }
            }
        }

        /// <summary>
        /// Columns, Rows, PS, HostPage, ScreenData and HomePosition all read the current entry and
        /// throw NotConnected while it is null.
        /// </summary>
        public int Columns
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(HostErrorCode.NotConnected);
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
                    throw new HostException(HostErrorCode.NotConnected);
                }

                return m_CurrentScreenEntry.Value.ScreenData.PS.Rows;
            }
        }

        public virtual bool NonBusyKeySent => false;

        /// <summary>
        /// Returns the presentation space's own Attributes array rather than a copy, so writes to
        /// it change the current screen.
        /// </summary>
        public uint[] PS
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(HostErrorCode.NotConnected);
                }

                return m_CurrentScreenEntry.Value.ScreenData.PS.Attributes;
            }
        }

        public void UpdateStatusFromOIA()
        {
            // NOP. UpdateStatusFromOIA does nothing in this class.
        }

        public override short HostPage
        {
            get
            {
                if (!m_CurrentScreenEntry.HasValue)
                {
                    throw new HostException(HostErrorCode.NotConnected);
                }

                return m_CurrentScreenEntry.Value.ScreenData.RegionInfo.HostCodePage;
            }
        }

        /// <summary>
        /// Keys that are not AID keys are ignored. In batch mode PageUp moves back one file and any
        /// other AID key except SYSREQ moves forward; at either end the matching boundary event
        /// fires and the same file is loaded again. Example with three files at index 2: Enter
        /// raises BatchEndReached and reposts the file at index 2.
        /// </summary>
        public void SendKey(string szKey)
        {
            var key = KeyTable.Instance[szKey];

            if (key.IsAidKey() == false)
            {
                return;
            }

            if (m_BatchMode)
            {
                // In batch mode SYSREQ neither moves nor reloads.
                if (key == VirtualKey.VK_SYSREQ)
                {
                    return;
                }
                if (VirtualKey.VK_PAGEUP == key)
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
                    if ((m_CurrentNllFileIndex + 1) < m_NllFileList.Count)
                    {
                        m_CurrentNllFileIndex++;
                        m_CurrentScreenFileName = m_NllFileList[m_CurrentNllFileIndex];
                    }
                    else
                    {
                        OnBatchEndReached();
                    }
                }

                // Reached after every move and at both boundaries, so each accepted key posts a
                // fresh screen for UpdatedAsync.
                OpenSingleFile(m_CurrentScreenFileName);
            }
            else
            {
                // Single-file mode: SYSREQ clears Busy and reposts the current screen as an
                // OIA-only change, using an empty HostScreenData if nothing was loaded yet. This
                // post is what releases a pending UpdatedAsync.
                if (key == VirtualKey.VK_SYSREQ)
                {
                    Status = Status & ~StatusIndicators.Busy;
                    m_CurrentScreenBufferBlock.Post(new HostScreenDataQueueEntry
                    (
                        m_CurrentScreenEntry?.ScreenData ?? new HostScreenData(),
                        PsState.NotChanged,
                        OiaState.Changed,
                        SessionState.NotBusy
                    ));
                }
                else
                {
                    // Other AID keys only set Busy and post nothing, so a waiting UpdatedAsync
                    // keeps waiting until SYSREQ.
                    Status = Status | StatusIndicators.Busy;
                }
            }
        }

        public void SendString(string data, bool writeDataToTrace)
        {
            // NOP. SendString does nothing in this class.
        }

        /// <summary>
        /// Writes are discarded; the value follows the loaded screen's cursor.
        /// </summary>
        public int Cursor
        {
            get => m_Cursor;
            set { }
        }

        /// <summary>
        /// Unlike the other screen properties, this does not throw when nothing is loaded; it
        /// returns a new default RegionInfo instead.
        /// </summary>
        public RegionInfo RegionInfo => m_CurrentScreenEntry?.ScreenData.RegionInfo ?? new RegionInfo();

        public HostScreenData ScreenData
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(HostErrorCode.NotConnected);
                }
                return m_CurrentScreenEntry.Value.ScreenData;
            }
        }

        /// <summary>
        /// The order matters: completing the block makes it refuse further posts, cancelling
        /// releases any awaiting UpdatedAsync, and the new source keeps future waits from being
        /// cancelled at once.
        /// </summary>
        public override void Disconnect()
        {
            // Cancel any pending updates
            m_CurrentScreenBufferBlock.Complete();
            m_CancellationTokenSource.Cancel();
            m_CancellationTokenSource = new();
            Reset();

            m_SingleFileName = string.Empty;
        }

        /// <summary>
        /// Does nothing; entries already queued stay in the block.
        /// </summary>
        public void ClearUpdate()
        {
        }

        public int HomePosition
        {
            get
            {
                if (m_CurrentScreenEntry == null)
                {
                    throw new HostException(HostErrorCode.NotConnected);
                }

                return m_CurrentScreenEntry.Value.ScreenData.HomeCursor;
            }
        }

        #endregion

        #region Implementation of the ILocalHost interface

        /// <summary>
        /// After Reset these read an empty name, index 0 and count 0; ScreenFile names the file
        /// last passed to OpenSingleFile.
        /// </summary>
        public virtual string BatchFile => m_BatchFileName;

        public virtual int BatchFileIndex => m_CurrentNllFileIndex;

        public virtual int BatchFileCount => m_NllFileList.Count;

        public virtual string ScreenFile => m_CurrentScreenFileName;

        #endregion Implementation of the ILocalhost interface

        #region Support methods

        /// <summary>
        /// Loads the file, queues it through SetScreen and only then raises NextScreen, so handlers
        /// see the new screen as current.
        /// </summary>
        void GotoNextScreen(string filename)
        {
            var prevScreen = CreateFromFile(filename);
            SetScreen(prevScreen);
            OnNextScreen();
        }

        /// <summary>
        /// Override point for turning a file name into screen data.
        /// </summary>
        protected virtual HostScreenData CreateFromFile(string filename) =>
            HostScreenData.LoadFromFile(filename);

        #endregion

        #region Implementtion

        /// <summary>
        /// m_CurrentScreenEntry is cleared before Status is assigned, so the overriding setter
        /// finds no entry to rebuild.
        /// </summary>
        void Reset()
        {
            m_Cursor = 0;
            m_BatchMode = false;
            m_CurrentScreenEntry = null;
            m_CurrentScreenFileName = string.Empty;
            m_BatchFileName = string.Empty;
            // An empty list, so BatchFileCount reads 0 rather than failing.
            m_NllFileList = new List<string>(0);
            m_CurrentNllFileIndex = 0;

            Status = Status & ~(StatusIndicators.Busy | StatusIndicators.Connected | StatusIndicators.ProceedToTopHint);
        }

        /// <summary>
        /// Tries the data-path mapping only if the name is missing, and keeps the mapped name only
        /// if that file exists. Batch mode and Busy are set before the list is read. ExtractScreens
        /// throws on an unreadable list or an unresolvable entry, and an empty list throws
        /// BatchFileEmpty.
        /// </summary>
        void OpenBatchFile(string batchFilename)
        {
            if (!File.Exists(batchFilename))
            {
                string temp = DataPathResolver.RelativeToAbsolute(batchFilename);
                if (File.Exists(temp))
                {
                    batchFilename = temp;
                }
            }

            m_BatchFileName = batchFilename;

            m_BatchMode = true;

            Status = Status | StatusIndicators.Busy;

            m_NllFileList = ExtractScreens(batchFilename);

            if (m_NllFileList.Count > 0)
            {
                // Shows the first listed screen.
                OpenSingleFile(m_NllFileList[0]);
            }
            else
            {
                throw new NewlookRuntimeException(string.Format(ResourceStrings.BatchFileEmpty, batchFilename));
            }
        }

        /// <summary>
        /// Records the name first, so ScreenFile names the file even if loading throws; Busy stays
        /// set until UpdatedAsync receives the entry.
        /// </summary>
        void OpenSingleFile(string filename)
        {
            m_CurrentScreenFileName = filename;

            Status = Status | StatusIndicators.Busy;

            GotoNextScreen(m_CurrentScreenFileName);
        }

        /// <summary>
        /// Marks both PS and OIA as changed and derives the session state from the screen's own
        /// Busy bit. The entry is a value type, so the posted copy is unaffected by later changes
        /// to m_CurrentScreenEntry.
        /// </summary>
        void SetScreen(HostScreenData screenData)
        {
            m_CurrentScreenEntry = new HostScreenDataQueueEntry
            (
                screenData,
                PsState.Changed,
                OiaState.Changed,
                screenData.Status.IsBusy() ? SessionState.Busy : SessionState.NotBusy
            );

            m_CurrentScreenBufferBlock.Post(m_CurrentScreenEntry.Value);
            m_Cursor = screenData.Cursor;
        }

        /// <summary>
        /// Reads one screen path per line: trailing whitespace is trimmed, blank lines are skipped,
        /// duplicates are kept and order is preserved. An entry not found as written is joined to
        /// the list file's folder, so a line "s1.nl" in a list stored in a folder named data
        /// resolves to s1.nl inside data when that file exists.
        /// </summary>
        static List<string> ExtractScreens(string batchFilePath)
        {
            try
            {
                var nllScreens = new List<string>();
                using (var sr = new StreamReader(batchFilePath))
                {
                    string? nextLine;
                    while ((nextLine = sr.ReadLine()) != null)
                    {
                        var lineBreakSlashZeroIndex = nextLine.IndexOf('\n');
                        if (lineBreakSlashZeroIndex >= 0)
                        {
                            nextLine = nextLine.Substring(0, lineBreakSlashZeroIndex - 1);
                        }

                        var singleFile = nextLine.TrimEnd();
                        if (!string.IsNullOrEmpty(singleFile))
                        {
                            if (!File.Exists(singleFile))
                            {
                                // An entry that cannot be found either way stops the whole load.
                                if (!ResolveFilePath(batchFilePath, ref singleFile))
                                {
                                    throw new NewlookRuntimeException
                                    (
                                        string.Format(ResourceStrings.BatchFileContainsInvalidEntry,
                                            batchFilePath, singleFile));
                                }
                            }

                            nllScreens.Add(singleFile);
                        }
                    }
                }

                return nllScreens;
            }
            catch (NewlookRuntimeException)
            {
                // Rethrown unchanged so the invalid-entry message is not replaced; any other
                // failure, such as an unreadable list, becomes OPENFILEFAILED with the original as
                // the inner exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new NewlookRuntimeException(string.Format(ResourceStrings.OPENFILEFAILED, batchFilePath), ex);
            }
        }

        /// <summary>
        /// Returns false when the list path has no folder part, as with a bare "run.nll". Otherwise
        /// it tries the folder joined with the entry, then that path's full form, and on success
        /// replaces singleFile with whichever one exists. Path.Combine returns a rooted entry
        /// unchanged, so such an entry is only tested again.
        /// </summary>
        static bool ResolveFilePath(string batchFilePath, ref string singleFile)
        {
            var batchFileDir = Path.GetDirectoryName(batchFilePath);
            if (string.IsNullOrWhiteSpace(batchFileDir))
            {
                return false;
            }

            var singleFileName = Path.Combine(batchFileDir, singleFile);
            if (!File.Exists(singleFileName))
            {
                var singleFileFullPath = Path.GetFullPath(singleFileName);
                if (!File.Exists(singleFileFullPath))
                {
                    return false;
                }

                singleFile = singleFileFullPath;
            }
            else
            {
                singleFile = singleFileName;
            }

            return true;
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Only the setter is overridden. While a screen is current, every status change replaces
        /// the entry with an OIA-changed, PS-unchanged copy whose session state follows the new
        /// Busy bit. Nothing is posted, so UpdatedAsync is not woken by it.
        /// </summary>
        public override StatusIndicators Status
        {
            protected set
            {
                base.Status = value;
                if (m_CurrentScreenEntry != null)
                {
                    m_CurrentScreenEntry = new HostScreenDataQueueEntry
                    (
                        m_CurrentScreenEntry.Value.ScreenData,
                        PsState.NotChanged,
                        OiaState.Changed,
                        value.IsBusy() ? SessionState.Busy : SessionState.NotBusy
                    );
                }
            }
        }

        /// <summary>
        /// Raising is skipped when no handler is attached.
        /// </summary>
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
        #endregion

        class NullScope : IDisposable
        {
            public void Dispose()
            {

            }
        }
    }
}
