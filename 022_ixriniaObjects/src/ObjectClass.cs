/*
 * Gives each kind of object an integer code, 0 meaning none: codes 0 to 12 are set explicitly,
 * later members count on by one, and aliases reuse existing codes.
 */
namespace ixrinia.Objects
{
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
        /// Response is 13, one past File, so Runtime is 26 and AddOn 27; inserting a member before
        /// the aliases renumbers every later one.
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
        Runtime,
        // Classes named by the object model's other objects, numbered on from here.
        AddOn,
        Application,
        Building,
        ButtonControl,
        ComHosting,
        Container,
        ControlCollection,
        ControlField,
        Core,
        DesignableField,
        Extended,
        FieldType,
        Fields,
        FormElement,
        FunctionKeyCollection,
        ListViewItemCollection,
        Navigation,
        Recognition,
        SubfileOption,
        TextBox,
        TopDownUIElement,
        TreeView,
        Variable,
        ViewObject,
        VisibleControl,
        TABLESITEM,
        AP_OC_LIST_BOX_FIELD,

        // Other names of the classes above.
        Unknown = None,
        SYSTEM = System,
        RECORDSET = Recordset,
        DbRecordSet = Recordset,
        ErrObject = Err,
        OC_DBCONNECTION = Connection,
        OC_DBFIELD = Field,
        FTPFILE = File,
        AP_OC_LIST_VIEW_COLUMN_HEADER = ListViewColumn
    }


}
