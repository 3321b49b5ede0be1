namespace ixrinia.Designer
{
    //
    // Summary:
    //     Defines the type of lock that should be placed on a database when files are opened.
    public enum DataLinkLockType
    {
        /// <summary>Database opens in shared mode.</summary>
        ShareDenyNone = 0,
        /// <summary>Database opens in shared mode with no local read locks.</summary>
        ShareDenyRead = 1,
        /// <summary>Database opens in shared mode with no local write locks.</summary>
        ShareDenyWrite = 2,
        /// <summary>Database opens in shared mode with no local read or write locks.</summary>
        ShareExclusive = 3
    }
}
