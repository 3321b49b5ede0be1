/*
 * Event data naming the table, and optionally the key, that a sync record change concerns.
 */
using System;

namespace ixrinia.Repository.Interfaces
{
    public class SyncRecordUpdatedEventArgs : EventArgs
    {
        public DbTableID? TableID {get;}
        public string Key {get;}

        /// <summary>
        /// The table ID may be null, and the key is null when omitted.
        /// </summary>
        public SyncRecordUpdatedEventArgs(DbTableID? tableID, string key=null)
        {
            TableID = tableID;
            Key = key;
        }
    }
}
