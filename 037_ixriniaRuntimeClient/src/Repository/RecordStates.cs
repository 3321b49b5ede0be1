namespace ixrinia.RuntimeClient.Repository
{
    /// <summary>
    /// States of a record as seen by the editor.
    /// </summary>
    public enum RecordStates
    {
        Unlocked,       //  Not locked to just readonly
        Locked,         //  Locked and editable
        LockFailed,     //  Lock attempt failed
        Error,          //  Error of some sort (perhaps loading failed)
        /// <summary>
        /// Both flags apply, so the record still needs unlocking when closed.
        /// </summary>
        ErrorLocked,    //  Error and locked.  Unlock on close.
    }
}
