/*
 * Serves an open access job from memory. Record formats and messages are added to local
 * collections, and subfile pages come from XML loaded in advance. LoadCombinedXml queues the outer
 * XML of each subfile page Job element under its record format name. GetSubfileRowsAsync hands
 * those pages out one per call in load order and returns empty rows once a format's queue is used
 * up. Record formats are keyed with an empty fourth key part, so lookups match on library, file
 * and name only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using JetBrains.Annotations;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.OpenAccess
{
    public class LocalOpenAccessJob : OpenAccessJobBase
    {
        #region Fields

        readonly List<Message> m_Messages = new List<Message>();
        /// <summary>
        /// Adding a format with the same library, file and name replaces the earlier one.
        /// </summary>
        readonly Dictionary<RecordFormatKey, RecordFormat> m_RecordFormats = new Dictionary<RecordFormatKey, RecordFormat>();

        // Key is recordformat name
        readonly Dictionary<string, Queue<string>> m_ExtraSubfilePages = new Dictionary<string, Queue<string>>();

        #endregion
        #region Constructors and Destructors

        public LocalOpenAccessJob()
            : base(DebugSingleton.LoggerFactory)
        { }

        #endregion
        #region Overrides of OpenAccessJobBase

        /// <summary>
        /// Each queued page is returned once because it is dequeued. For example, with one page
        /// queued the first call parses it and the second gets the result of
        /// CreateEmptyRequestedRows.
        /// </summary>
        public override async Task<RequestedRows> GetSubfileRowsAsync(string jobNumber, RecordFormat recordFormat, int fromRecord, int recordsToRead,
            List<string> hiddenColumnsToPopulate, CancellationToken cancelToken)
        {
            Queue<string> queuedPages;
            if (m_ExtraSubfilePages.TryGetValue(recordFormat.Name, out queuedPages) && queuedPages.Count > 0)
            {
                var xml = queuedPages.Dequeue();
                return await CreateRowsRequestResultFromXmlAsync(xml, cancelToken).ConfigureAwait(false);
            }
            return CreateEmptyRequestedRows();
        }

        public override IEnumerable<Message> Messages => m_Messages;

        public override IEnumerable<RecordFormat> RecordFormats => m_RecordFormats.Values;

        public override void AddRecordFormat(RecordFormat recordFormat)
        {
            if (recordFormat == null)
                throw new ArgumentNullException("recordFormat");

            var key = new RecordFormatKey(recordFormat.Library, recordFormat.File, recordFormat.Name, "");
            m_RecordFormats[key] = recordFormat;
        }

        public override void AddMessage(Message message)
        {
            m_Messages.Add(message);
        }

        [CanBeNull]
        public override Message GetMessage(string file, string id)
        {
            // A null file (the default message file) matches messages saved without one.
            return m_Messages.FirstOrDefault(message => message.Id == id && (message.File ?? string.Empty) == (file ?? string.Empty));
        }

        public override Task<RecordFormat> GetRecordFormatAsync(RecordFormatKey key, DateTime timeStamp, CancellationToken cancelToken)
        {
            // The fourth key part is dropped so the key matches those built in AddRecordFormat,
            // where the third part holds the record format name.
            var queryKey = new RecordFormatKey(key.Library, key.File, key.Field, "");

            RecordFormat recordFormat;
            // The method is not async, so a missing format throws here rather than as a faulted
            // task.
            if (!m_RecordFormats.TryGetValue(queryKey, out recordFormat))
                throw new KeyNotFoundException();

            return Task.FromResult(recordFormat);
        }

        public override void LoadCombinedXml(XElement rootNewlookElement)
        {
            // Base loading runs first, and then the subfile pages are read from the same tree.
            base.LoadCombinedXml(rootNewlookElement);

            // The path is absolute, so it is evaluated from the root of the tree that holds the
            // element, whose top element must be NL.
            foreach (var jobSubfilePage in rootNewlookElement.XPathSelectElements("/NL/SubfilePages/Job"))
            {
                var formatDataElement = jobSubfilePage.XPathSelectElement("./fmtDta");
                var recordFormatName = formatDataElement.Attribute("name")?.Value;
                var library = formatDataElement.Attribute("lib")?.Value;
                var displayFile = formatDataElement.Attribute("dspf")?.Value;
                // The url is set before the page is serialized, so the queued XML carries it. For
                // example, lib A, dspf B and name C give /A/B/C.xml.
                formatDataElement.SetAttributeValue("url", "/" + library + "/" + displayFile + "/" + recordFormatName + ".xml");
                // Pages without a record format name are not queued, although their fmtDta element
                // already got a url.
                if (!string.IsNullOrWhiteSpace(recordFormatName))
                {
                    Queue<string> queuedSubfileDataPages;
                    if (!m_ExtraSubfilePages.TryGetValue(recordFormatName, out queuedSubfileDataPages))
                    {
                        queuedSubfileDataPages = new Queue<string>();
                        m_ExtraSubfilePages[recordFormatName] = queuedSubfileDataPages;
                    }
                    // MoveToContent followed by ReadOuterXml gives the whole Job element as one
                    // string, which GetSubfileRowsAsync later parses.
                    var xr = jobSubfilePage.CreateReader();
                    xr.MoveToContent();
                    queuedSubfileDataPages.Enqueue(xr.ReadOuterXml());
                }
            }
        }

        public override void PostCommand(string command)
        {
        }
        #endregion
    }
}
