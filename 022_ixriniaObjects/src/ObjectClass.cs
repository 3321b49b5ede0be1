namespace ixrinia.Objects
{
    /// <summary>
    /// Declaration order matters from Response on. Those members are numbered implicitly from 13 up
    /// to Runtime = 27, so inserting or reordering there shifts every later value.
    /// </summary>
    public enum ObjectClass
    {
        None                    = 0,
        System                  = 1,
        Clipboard			    = 2,
        App					    = 3,
        Form					= 4,
        Control				    = 5,
        Link					= 6,
        Connection			    = 7,
        Recordset			    = 8,
        Field					= 9,
        Err                      = 10,
        FunctionKey              = 11,
        File                     = 12,
        /// <summary>
        /// Implicit numbering resumes here at 13 after File = 12.
        /// </summary>
        Response,
        DataGridRow,
        DataGridColumn,
        DataGridCell,
        ListViewItem,
        ListViewColumn,
        Transaction,
        TransactionStep,
        TransactionField,
        Collection,
        OpenAccess,
        Sessions,
        Session,
        Runtime

    }


}
