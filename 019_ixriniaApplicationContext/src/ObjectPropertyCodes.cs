namespace ixrinia.ApplicationContext
{
    // Property codes of the script objects that had none declared (the ones beside them are in
    // Value.cs). Codes start at 10 like the other object property-code enums; each is unique
    // within its object.

    /// <summary>
    /// Properties of the System object (<see cref="SystemObject"/>).
    /// </summary>
    public enum SystemPropertyCodes
    {
        Colors = 10,
        ComputerName = 11,
        Cpu = 12,
        Dpi = 13,
        HorzRes = 14,
        IpAddr = 15,
        LocaleId = 16,
        OsPlatform = 17,
        OsVersion = 18,
        UserName = 19,
        VertRes = 20
    }

    /// <summary>
    /// Properties of an FTP file or folder (<see cref="FtpFileObject"/>).
    /// </summary>
    public enum FtpFilePropertyCodes
    {
        CONTENTS = 10,
        GROUP = 11,
        LOCATION = 12,
        MODIFIED = 13,
        NAME = 14,
        OWNER = 15,
        PERMISSIONS = 16,
        SIZE = 17,
        TYPE = 18
    }

    /// <summary>
    /// Properties of the OpenAccess object (<see cref="OpenAccessObject"/>).
    /// </summary>
    public enum OpenAccessPropertyCodes
    {
        JOBNAME = 10,
        JOBNUMBER = 11,
        SYSTEMNAME = 12,
        USERNAME = 13,
        VERSION = 14
    }

    /// <summary>
    /// Properties of the Link object (<see cref="LinkObject"/>).
    /// </summary>
    public enum LinkObjectPropertyCodes
    {
        SOURCE = 10,
        TOPIC = 11,
        ANSI = 12
    }

    /// <summary>
    /// Properties of a transaction object (<see cref="TransactionObject"/>).
    /// </summary>
    public enum TransactionPropertyCodes
    {
        PrivateName = 10,
        PrivateInputs = 11,
        PrivateOutputs = 12
    }

    /// <summary>
    /// Properties of the Repository object (<see cref="RepositoryObject"/>).
    /// </summary>
    public enum RepositoryPropertyCodes
    {
        PrivateTransactions = 10
    }

    /// <summary>
    /// Properties of a list view item and its sub-items; the codes follow the tree view node's
    /// (<see cref="TreeViewNode.TreeViewNodeProperties"/>) for the same names.
    /// </summary>
    public enum ListViewItemProperties
    {
        LISTITEMPROP_BACKCOLOR = 1005,
        LISTITEMPROP_CHECKED = 1006,
        LISTITEMPROP_ENABLED = 1007,
        LISTITEMPROP_FORECOLOR = 1008,
        LISTITEMPROP_ICON = 1009,
        LISTITEMPROP_KEY = 1010,
        LISTITEMPROP_SELECTED = 1011,
        LISTITEMPROP_SMALLICON = 1012,
        LISTITEMPROP_TEXT = 1015,
        LISTITEMPROP_SUBITEMS = 1025
    }

    /// <summary>
    /// Properties of a list view column header.
    /// </summary>
    public enum ListViewColumnHeaderProperties
    {
        COLUMNHEADERPROP_ALIGNMENT = 1001,
        COLUMNHEADERPROP_ICON = 1002,
        COLUMNHEADERPROP_INDEX = 1003,
        COLUMNHEADERPROP_TAG = 1004,
        COLUMNHEADERPROP_TEXT = 1005,
        COLUMNHEADERPROP_WIDTH = 1006
    }
}
