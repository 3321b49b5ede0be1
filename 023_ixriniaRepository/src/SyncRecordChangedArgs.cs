/*
 * Event data that names a table and, optionally, a record key, which is null when none is given.
 */
using System;

namespace ixrinia.Repository
{
    public class SyncRecordChangedArgs : EventArgs
    {
        public DbTableID TableID { get; }

        public string Key { get; }

        public SyncRecordChangedArgs(DbTableID tableID, string key = null)
        {
            TableID = tableID;
            Key = key;
        }
    }
}
