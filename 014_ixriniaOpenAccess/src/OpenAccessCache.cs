/*
 * Caches record formats in memory, keyed by library, file and record format name, with each entry
 * stamped with the local time it was stored. TryGetValue returns a cached format only when its
 * stamp is less than a day old and the format's own server time stamp is not older than the one
 * passed in; otherwise it reports a miss. AddRecordFormat and AddOrUpdate both replace any entry
 * under the same key and give it a fresh stamp.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ixrinia.Utilities;
using DateTime = System.DateTime;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    public class OpenAccessCache
    {
        public OpenAccessCache(ILoggerFactory loggerFactory)
        {
            m_Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.DatasheetSubfile);
        }
        #region Fields

        readonly ILogger m_Logger;

        ConcurrentDictionary<CachedRecordFormatKey, CachedRecordFormat> m_RecordFormatCache;
        /// <summary>
        /// Created on first access rather than in the constructor.
        /// </summary>
        ConcurrentDictionary<CachedRecordFormatKey, CachedRecordFormat> RecordFormatCache
            => m_RecordFormatCache ?? (m_RecordFormatCache = new ConcurrentDictionary<CachedRecordFormatKey, CachedRecordFormat>());

        #endregion
        #region Private class CachedRecordFormatKey

        /// <summary>
        /// Inheriting Tuple gives value equality and hashing over the three strings, which lets a
        /// newly built key find an existing entry.
        /// </summary>
        class CachedRecordFormatKey : Tuple<string, string, string>
        {
            public string Libarary => Item1;
            public string File => Item2;
            public string Field => Item3;

            public CachedRecordFormatKey(string library, string file, string field)
                : base(library, file, field)
            { }
        }

        #endregion
        #region Private class CachedRecordFormat

        class CachedRecordFormat
        {
            public DateTime? TimeStamp { get; set; }

            [CanBeNull]
            public RecordFormat RecordFormat { get; set; }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// An entry stored through AddOrUpdate with a null format shows up here as a null item.
        /// </summary>
        public IEnumerable<RecordFormat> RecordFormats
            => RecordFormatCache.Values.Select(x => x.RecordFormat);

        public void AddRecordFormat(RecordFormat recordFormat)
        {
            if (recordFormat == null)
                throw new ArgumentNullException(nameof(recordFormat));

            var key = new CachedRecordFormatKey(recordFormat.Library, recordFormat.File, recordFormat.Name);
            RecordFormatCache[key] = new CachedRecordFormat { RecordFormat = recordFormat, TimeStamp = DateTime.Now };
        }

        public bool TryGetValue(OpenAccessJobBase.RecordFormatKey recordFormatKey, DateTime serverTimeStamp, [CanBeNull] out RecordFormat value)
        {
            // The job key's Field takes the slot that AddRecordFormat fills with the record format
            // name.
            var key = new CachedRecordFormatKey(recordFormatKey.Library, recordFormatKey.File, recordFormatKey.Field);
            value = null;

            // Entries a day old or older are skipped but not removed. For example, an entry stored
            // at 09:00 yesterday is stale from 09:00 today.
            if (RecordFormatCache.TryGetValue(key, out var cachedRecordFormat)
                && cachedRecordFormat?.TimeStamp != null && cachedRecordFormat.RecordFormat != null
                && cachedRecordFormat.TimeStamp > DateTime.Now - TimeSpan.FromDays(1))
            {
                // A server stamp newer than the cached format's stamp counts as a miss.
                if (cachedRecordFormat.RecordFormat.ServerTimeStamp >= serverTimeStamp)
                {
                    m_Logger.Debug($"OA: Using cached Record Format for {recordFormatKey.SourceUrl}. Timestamp: {cachedRecordFormat.TimeStamp}");
                    value = cachedRecordFormat.RecordFormat;
                    return true;
                }
            }

            return false;
        }

        public RecordFormat AddOrUpdate(OpenAccessJobBase.RecordFormatKey recordFormatKey, RecordFormat recordFormat)
        {
            var cachedRecordFormatKey = new CachedRecordFormatKey(recordFormatKey.Library, recordFormatKey.File, recordFormatKey.Field);
            var cachedRecordFormat = new CachedRecordFormat { TimeStamp = DateTime.Now, RecordFormat = recordFormat };
            // The update delegate ignores the existing entry, so the new entry always wins, and
            // the format returned is the one passed in.
            cachedRecordFormat = RecordFormatCache.AddOrUpdate(cachedRecordFormatKey, cachedRecordFormat, (key, existingRec) => cachedRecordFormat);
            return cachedRecordFormat.RecordFormat;
        }

        #endregion
    }
}
