/*
 * Defines the provider-independent base for a record set opened by a DbConnection. Subclasses
 * supply navigation, editing, field creation and the Properties dictionary that backs the state
 * and count properties. Load walks every row from the first, passes each row's column values to a
 * callback, then moves back to the first row. Fields are built once on first access and cached.
 * Close and Dispose route to the virtual Dispose(bool), which derived classes override to release
 * their resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Database
{
    [ObjectClass(ObjectClass.RECORDSET)]
    [DisplayName("DB RecordSet")]
    [DefaultProperty("Fields")]
    public abstract class DbRecordSet : IDbRecordSet, IDisposable
    {
        private DbConnection m_Connection;
        private IReadOnlyList<IDbField> m_Fields;
        public abstract IDbField CreateField(int iIndex);

        /// <summary>
        /// Set even when loading throws or is cancelled, so it marks that a load was attempted, not
        /// that every row was read.
        /// </summary>
        public bool IsLoaded { get; private set; }
        public abstract IReadOnlyDictionary<DbFieldProperty, Value> GetColumnProperties(int columnIndex);

        public abstract void Move(DBMoveOption moveOption);

        public abstract int Seek(string strKey, DBSeekOption seekOption);

        public void Load()
        {
            // Used when only the cursor walk matters; the callback discards every row.
            Load((index, data) =>
                {
                    return;
                }, CancellationToken.None
            );
        }

        public void Load(LoadRowDelegate loadRowCallback, CancellationToken cancellationToken)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                InnerLoad(loadRowCallback, cancellationToken);
            }
            finally
            {
                // Setting this in finally means an exception from InnerLoad still flags the set as
                // loaded, but then skips the timing log below.
                IsLoaded = true;
            }
            ActiveConnection.Logger.Info($"DbRecordSet.Load({Source}) '{stopWatch.ElapsedMilliseconds}' elpased.");
        }

        protected virtual void InnerLoad(LoadRowDelegate loadRowCallback, CancellationToken cancellationToken)
        {
            var rowIndex = 0;
            // If there is no first row, the callback is never called; the final move to FIRST
            // below still runs.
            if (this.TryMove(DBMoveOption.FIRST))
            {
                do
                {
                    // Each row is passed as a list of (ColumnHeading, Value) pairs in field order.
                    // With three rows, the callback receives indices 0, 1 and 2, and the loop ends
                    // when the next move fails or EOF turns true. Cancellation is checked before
                    // moving, so a cancelled load stops without advancing.
                    var data = Fields.Select(field => new KeyValuePair<string, Value>(field.ColumnHeading, field.Value)).ToList();
                    loadRowCallback(rowIndex, data);

                    rowIndex++;
                } while (!cancellationToken.IsCancellationRequested && this.TryMove(DBMoveOption.NEXT) && !EOF);
            }

            // This leaves the cursor on the first row, so callers can navigate after loading
            // without repositioning.
            this.TryMove(DBMoveOption.FIRST);
        }

        public void Close()
        {
            // Close and Dispose are the same operation; the base Dispose(bool) is empty, so any
            // release comes from a derived override.
            Dispose();
        }

        public DbConnection ActiveConnection => m_Connection;

        public bool BOF => Properties[DbRecordSetProperty.ISBOF];

        public virtual DBCursorLocationConstants CursorLocation => Value.Converter.ToEnum<DBCursorLocationConstants>(Properties[DbRecordSetProperty.CURSORLOCATION]);

        /// <summary>
        /// Unlike CursorLocation and CommandType, the conversion here and in EditMode supplies an
        /// explicit default enum value to ToEnum.
        /// </summary>
        public virtual DBCursorTypeConstants CursorType => Value.Converter.ToEnum<DBCursorTypeConstants>(Properties[DbRecordSetProperty.CURSORTYPE], DBCursorTypeConstants.DBOpenForwardOnly);

        public virtual DBCommandTypeConstants CommandType => Value.Converter.ToEnum<DBCommandTypeConstants>(Properties[DbRecordSetProperty.COMMANDTYPE]);

        public DBEditModeConstants EditMode => Value.Converter.ToEnum<DBEditModeConstants>(Properties[DbRecordSetProperty.EDITMODE], DBEditModeConstants.EditNone);

        public bool EOF => Properties[DbRecordSetProperty.ISEOF];

        public int FieldCount => Properties[DbRecordSetProperty.NOOFFIELDS];

        public int KeyFieldCount => Properties[DbRecordSetProperty.NOOFKEYFIELDS];

        public int RecordCount => Properties[DbRecordSetProperty.NOOFRECORDS];

        public IReadOnlyList<IDbField> Fields
        {
            get
            {
                // The list is cached after the first build, so a later change in FieldCount is not
                // reflected.
                if (m_Fields != null) return m_Fields;

                var fieldCount = FieldCount;
                // A negative count is treated as a provider failure and reported with the source
                // name. A count of 0 yields an empty list.
                if (fieldCount < 0)
                {
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NATIVE_METHOD_FIELDS_FAILED, Source);
                }
                var fields = new List<IDbField>(fieldCount);
                for (var i = 0; i < fieldCount; i++)
                {
                    var @field = CreateField(i);
                    // A null from CreateField aborts the whole build and nothing is cached, so the
                    // next access tries again from index 0.
                    if (@field == null)
                    {
                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NATIVE_METHOD_FAILED);
                    }
                    fields.Add(@field);
                }

                m_Fields = fields.AsReadOnly();
                return m_Fields;
            }
        }

        public virtual string Filter => Properties[DbRecordSetProperty.FILTER];

        public virtual string Index => Properties[DbRecordSetProperty.INDEX];

        public virtual DBLockTypeConstants LockType => Value.Converter.ToEnum<DBLockTypeConstants>(Properties[DbRecordSetProperty.LOCKTYPE]);

        public string Source { get; }
        public abstract IReadOnlyDictionary<DbRecordSetProperty, Value> Properties { get; }

        protected internal DbRecordSet(DbConnection connection, string source)
        {
            m_Connection = connection;
            Source = source;
        }

        public abstract void AddNew();

        public abstract void Delete();

        public abstract int Find(string strCriteria, DBFindOption findOption);

        public abstract void Update();

        public abstract void CancelUpdate();

       ~DbRecordSet()
        {
            // The connection reference is dropped after Dispose(false) so the finalized record set
            // holds no link back to its connection.
            Dispose(false);
            m_Connection = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispose)
        {
        }

    }
}
