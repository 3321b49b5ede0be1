/*
 * Carries the table and optional record key for a sync-record update, and lists the database
 * tables by numeric ID. The key defaults to null when only the table is given. The enum gives
 * explicit values for some members, and the others continue counting from the member before them,
 * so the numbers are not in declaration order.
 */
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System;
using System.Collections.Concurrent;
using ixrinia.CIndex;
using System.Runtime.CompilerServices;

namespace ixrinia.Repository
{
    public class SyncRecordUpdatedArgs : EventArgs
    {
        public DbTableID TableID { get; private set; }

        public string Key { get; private set; }

        public SyncRecordUpdatedArgs(DbTableID tableID, string key = null)
        {
            TableID = tableID;
            Key = key;
        }
    }

    public enum DbTableID
    {
        Info = 1,
        ScreenIDs,
        ScreenPS,
        ScreenProperties,
        /// <summary>
        /// Explicitly 14, out of sequence; Macros restarts at 5, so Actions to Transactions take 6
        /// through 13 and no two members collide.
        /// </summary>
        ScreenRevisions = 14,
        Macros = 5,
        Actions,
        Filters,
        Borders,
        SubMarkers,
        CheckValues,
        Connections,
        WebServices,
        Transactions,

        // Next 'slot' is 15

    }
}
