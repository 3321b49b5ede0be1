/*
 * Loads subfile rows from the server in blocks for a data grid. Loading either runs synchronously
 * through the dispatcher or goes through a request queue drained by a background loop, once
 * StartAsyncProcessing has created that queue. Each received block goes to ProcessReceivedResults,
 * which hands the rows to the subfile owner and to ApplyExtraSubfileCells on the dispatcher and
 * then decides whether to request more. An empty block ends loading and sets MaxPages, and in
 * load-all mode it also completes the queue and raises AllRecordsLoaded. Failures are logged,
 * complete the queue and are kept in LastException.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using JetBrains.Annotations;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    public class OpenAccessDataSource : IDataGridSource, IDisposable
    {
        /// <summary>
        /// Cancelled by Dispose and linked with the caller's token in the queue loop, so either one
        /// stops the loop.
        /// </summary>
        readonly CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();
        readonly IDispatcher m_Dispatcher;
        readonly ILogger m_Logger;
        /// <summary>
        /// Null until StartAsyncProcessing runs; while it is null, Request loads rows
        /// synchronously.
        /// </summary>
        BufferBlock<RecordRequest> m_RequestQueue;

        #region Static Constructor

        public static bool LoadAllRecordsWhenSubfileUnknownLength { get; private set; }
        public static int LoadAllRecordsLengthLimit { get; private set; }

        /// <summary>
        /// Reads the application settings once, before the class is first used.
        /// </summary>
        static OpenAccessDataSource()
        {
            LoadStaticConfigurationProperties(ConfigurationManager.AppSettings);
        }

        /// <summary>
        /// Both values are reset to their defaults, true and 1000, before reading, so keys missing
        /// from the collection restore the defaults. A negative limit is clamped to 0.
        /// </summary>
        public static void LoadStaticConfigurationProperties(NameValueCollection nameValueCollection)
        {
            LoadAllRecordsWhenSubfileUnknownLength = true;
            LoadAllRecordsLengthLimit = 1000;

            if (nameValueCollection.TryGetBoolean("LoadAllRecordsWhenSubfileUnknownLength", out var value))
                LoadAllRecordsWhenSubfileUnknownLength = value;

            if (nameValueCollection.TryGetInt32("LoadAllRecordsLengthLimit", out var intValue))
                LoadAllRecordsLengthLimit = Math.Max(0, intValue);
        }

        #endregion
        #region Constructors and Destructors

        public OpenAccessDataSource(Subfile subfile, int blockSize, bool loadAllRecords, IDispatcher dispatcher, ILoggerFactory loggerFactory)
        {
            m_Dispatcher = dispatcher;
            m_Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.DatasheetSubfile);
            Subfile = subfile;
            BlockSize = blockSize;
            // A load-all request is kept only when allowed. With an unknown length (a negative
            // RecordCount), the LoadAllRecordsWhenSubfileUnknownLength setting decides; otherwise
            // the count must be below the limit. For example, with a limit of 1000, 999 records
            // load all and 1000 do not.
            if (loadAllRecords)
            {
                if (subfile.RecordCount < 0)
                    loadAllRecords = LoadAllRecordsWhenSubfileUnknownLength;
                else
                    loadAllRecords = subfile.RecordCount < LoadAllRecordsLengthLimit;
            }

            LoadAllRecords = loadAllRecords;
        }

        #endregion
        #region Delegate ApplyExtraSubfileCellsHandler

        public delegate void ApplyExtraSubfileCellsHandler(OpenAccessDataSource dataSource, RequestedRows rowsRequestResult);

        #endregion
        #region Events

        public event ApplyExtraSubfileCellsHandler ApplyExtraSubfileCells;

        protected virtual void OnApplyExtraSubfileCells(RequestedRows rowsRequestResult)
        {
            // Handlers of ApplyExtraSubfileCells also run on the dispatcher, after the rows have
            // been added, even when results arrive on the background loop.
            m_Dispatcher.DispatchIfNecessary(()=>
            {
                // Adding records have to be done on dispatcher thread
                foreach (var rowResult in rowsRequestResult.Rows)
                    Subfile.Owner.AddFormatData(rowResult);
                ApplyExtraSubfileCells?.Invoke(this, rowsRequestResult);
            });
        }

        public delegate void AllRecordsLoadedHandler();

        public event AllRecordsLoadedHandler AllRecordsLoaded;

        /// <summary>
        /// Raised through the dispatcher so handlers run there even when loading finished on the
        /// background loop.
        /// </summary>
        protected virtual void OnAllRecordsLoaded()
        {
            m_Dispatcher.DispatchIfNecessary(()=>
            {
                AllRecordsLoaded?.Invoke();
            });
        }

        #endregion

        public Subfile Subfile { get; }
        public Exception LastException { get; private set; }
        public int ActivePage { get; set; }

        /// <summary>
        /// Stays -1 until an empty block has been received.
        /// </summary>
        private int m_MaxPages = -1;
        /// <summary>
        /// A known positive RecordCount gives pages by rounding up; for example, 45 records with a
        /// block size of 20 give 2 pages plus 1 for the remainder, so 3. Otherwise the value set by
        /// the last empty block, or -1, is returned.
        /// </summary>
        public int MaxPages
        {
            get
            {
                if (Subfile.RecordCount > 0)
                {
                    // We have a recordCount from the server
                    var pages = Subfile.RecordCount / BlockSize;

                    if (Subfile.RecordCount % BlockSize > 0)
                        pages++;

                    return pages;
                }
                return m_MaxPages;
            }
            private set
            {
                m_MaxPages = value;
            }
        }

        int BlockSize { get; }
        bool IsAllRecordsLoaded { get; set; }

        public bool LoadAllRecords { get; }

        /// <summary>
        /// Counts only requests still waiting; a request already taken by the loop is not included,
        /// and without a queue this is false.
        /// </summary>
        public bool IsRequestInProgress => m_RequestQueue?.Count > 0;

        #region Implementation of IDisposable

        /// <summary>
        /// Completing the queue makes later posts fail, and cancelling ends the loop's pending
        /// receive.
        /// </summary>
        public void Dispose()
        {
            m_RequestQueue?.Complete();
            m_CancellationTokenSource.Cancel();
        }

        #endregion

        /// <summary>
        /// Can be called only once, because a second call finds the queue already created and
        /// throws. Requests made before this call load synchronously.
        /// </summary>
        public Task StartAsyncProcessing(CancellationToken token)
        {
            if (m_RequestQueue != null)
                throw new InvalidOperationException();

            m_RequestQueue = new BufferBlock<RecordRequest>();
            return Task.Run(async () => await RequestQueueMonitor(token).ConfigureAwait(false));
        }

        public void Request(int fromRecord)
        {
            Request(fromRecord, BlockSize);
        }

        /// <summary>
        /// A count of zero or less does nothing. For folded subfiles the start record is divided by
        /// the fold size; for example, record 10 with a fold size of 2 becomes 5.
        /// </summary>
        public void Request(int fromRecord, int recordsToLoad)
        {
            var loadingSize = Math.Max(0, recordsToLoad);
            if (loadingSize == 0)
                return;

            // Reset from record if subfile is folded.
            if (Subfile.FoldSize > 1)
                fromRecord /= Subfile.FoldSize;

            // A known last record caps the count, for example a last record of 50 and a start of
            // 45 allow at most 5 records.
            if (Subfile.LastRecord >= 0)
                recordsToLoad = Math.Min(recordsToLoad, Subfile.LastRecord - fromRecord);

            // The queued path carries only the capped count, and the loop uses BlockSize for the
            // first block. The synchronous path uses the uncapped count as the first block size
            // and the capped count to find the end record.
            if (m_RequestQueue != null)
                m_RequestQueue.Post(new RecordRequest(fromRecord, recordsToLoad));
            else
                RequestRows(fromRecord, loadingSize, recordsToLoad);
        }

        /// <summary>
        /// Takes one request at a time. Before loading it, the loop drops queued requests whose
        /// start falls inside that request's range and stops at the first one outside, which it
        /// posts back to the end of the queue. For example, while handling a request for 0 to 19,
        /// queued starts of 5 and 30 drop 5 and re-post 30.
        /// </summary>
        async Task RequestQueueMonitor(CancellationToken token)
        {
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, m_CancellationTokenSource.Token))
            {
                while (!linkedTokenSource.IsCancellationRequested)
                {
                    var request = await m_RequestQueue.ReceiveAsync(linkedTokenSource.Token).ConfigureAwait(false);
                    if (linkedTokenSource.IsCancellationRequested)
                        break;

                    // Get all current request from the queue
                    while (m_RequestQueue.TryReceive(out var tmp))
                    {
                        if ((tmp.FromRecord >= request.FromRecord) && (tmp.FromRecord < (request.FromRecord + request.RecordsToLoad)))
                            continue;
                        m_RequestQueue.Post(tmp);
                        break;
                    }

                    await RequestRowsAsync(request.FromRecord, BlockSize, request.RecordsToLoad, linkedTokenSource.Token)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Keeps requesting blocks until ProcessReceivedResults returns false or the token is
        /// cancelled. Cancellation is ignored, while other errors are logged and recorded through
        /// OnError.
        /// </summary>
        async Task RequestRowsAsync(int fromRecord, int requestSize, int recordsToLoad, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var requestedRowsResult = await Subfile.RequestRowsAsync(fromRecord, requestSize, token).ConfigureAwait(false);
                    if (!ProcessReceivedResults(ref fromRecord, out requestSize, recordsToLoad, requestedRowsResult))
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, "OA: Unable to apply subfile data - giving up");
                OnError(ex);
            }
        }

        void RequestRows(int fromRecord, int requestSize, int recordsToLoad)
        {
            try
            {
                while (true)
                {
                    var innerFromRecord = fromRecord;
                    var innerRequestSize = requestSize;
                    // Run returns the received rows, so each block arrives before the next pass
                    // through the loop. The lambda reads the copies taken for this pass.
                    var requestedRowsResult = m_Dispatcher.Run(() => Subfile.RequestRowsAsync(innerFromRecord, innerRequestSize, CancellationToken.None), CancellationToken.None);
                    if (!ProcessReceivedResults(ref fromRecord, out requestSize, recordsToLoad, requestedRowsResult))
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, "OA: Unable to apply subfile data - giving up");
                OnError(ex);
            }
        }

        /// <summary>
        /// Returns true with fromRecord and requestSize set for the next block, or false to stop.
        /// In load-all mode any non-empty block continues from the record after the last one
        /// received. Otherwise a block continues only while its last record is below fromRecord +
        /// recordsToLoad - 1. For example, from 0 with 50 records to load and a block size of 20, a
        /// block ending at 19 leads to a request from 20 for min(20, 49 - 19) = 20 rows.
        /// </summary>
        bool ProcessReceivedResults(ref int fromRecord, out int requestSize, int recordsToLoad, RequestedRows requestedRowsResult)
        {
            requestSize = 0;

            OnApplyExtraSubfileCells(requestedRowsResult);

            if (requestedRowsResult.Rows.Count > 0)
            {
                var endAtRecord = EndRecord(fromRecord, recordsToLoad);
                var lastRecord = requestedRowsResult.Rows.Last().RecordNumber;
                if (LoadAllRecords)
                {
                    requestSize = BlockSize;
                    fromRecord = lastRecord + 1;
                    return true;
                }

                if (lastRecord < endAtRecord)
                {
                    requestSize = Math.Min(BlockSize, endAtRecord - lastRecord);
                    fromRecord = lastRecord + 1;
                    return true;
                }
            }
            else
            {
                // An empty block marks the end. For example, an empty block at record 60 with a
                // block size of 20 gives 60 / 20 + 1 = 4 pages, and the active page is pulled back
                // to page 3 if it lies beyond.
                MaxPages = (fromRecord / BlockSize) + 1;
                ActivePage = Math.Min(ActivePage, MaxPages - 1);
                // Only the first empty block in load-all mode completes the queue and raises the
                // event.
                if (LoadAllRecords && !IsAllRecordsLoaded)
                {
                    IsAllRecordsLoaded = true;
                    m_RequestQueue?.Complete();
                    OnAllRecordsLoaded();
                }
            }

            return false;
        }

        /// <summary>
        /// Completing the queue stops further requests from being posted, and the exception stays
        /// readable through LastException.
        /// </summary>
        void OnError(Exception exception)
        {
            m_RequestQueue?.Complete();
            m_Logger.Error($"OA: Error - {exception}");
            LastException = exception;
        }

        /// <summary>
        /// Gives the last record inclusively; for example, loading 5 records from 10 ends at 14.
        /// </summary>
        int EndRecord(int fromRecord, int recordsToLoad)
        {
            return (fromRecord + recordsToLoad) - 1;
        }

        class RecordRequest
        {
            public int FromRecord { get; }
            public int RecordsToLoad { get; }

            public RecordRequest(int fromRecord, int recordsToLoad)
            {
                FromRecord = fromRecord;
                RecordsToLoad = recordsToLoad;
            }
        }
    }
}
