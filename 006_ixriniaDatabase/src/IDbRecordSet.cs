/*
 * Defines a disposable, cursor-style record set: it reports its position, edit mode, cursor
 * options, fields and properties. It loads rows, edits the current row through AddNew, Update,
 * CancelUpdate and Delete, and moves by direction, by key or by search.
 */
using ixrinia.Objects;
using System.Collections.Generic;
using System.Threading;

namespace ixrinia.Database
{
    public interface IDbRecordSet : System.IDisposable
    {
        bool BOF { get; }
        DBCursorLocationConstants CursorLocation { get; }
        DBCursorTypeConstants CursorType { get; }
        DBCommandTypeConstants CommandType { get; }
        DBEditModeConstants EditMode { get; }
        bool EOF { get; }
        string Filter { get; }
        IReadOnlyList<IDbField> Fields { get; }
        string Index { get; }
        DBLockTypeConstants LockType { get; }
        IReadOnlyDictionary<DbRecordSetProperty, Value> Properties { get; }
        int RecordCount { get; }
        string Source { get; }

        void Load();
        /// <summary>
        /// This overload hands rows to a LoadRowDelegate and can be stopped through the token.
        /// </summary>
        void Load(LoadRowDelegate loadRowCallback, CancellationToken cancelationToken);
        IDbField CreateField(int index);

        void AddNew();
        void Delete();
        void Update();
        void CancelUpdate();

        void Move(DBMoveOption moveOption);
        /// <summary>
        /// Seek and Find return an int status, not a bool.
        /// </summary>
        int Seek(string key, DBSeekOption seekOption);
        int Find(string key, DBFindOption findOption);
        void Close();
    }
}
