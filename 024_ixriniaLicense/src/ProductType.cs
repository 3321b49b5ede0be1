#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// Product type
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// Unspecified is zero and the default. GetProductName maps unlisted values to the
        /// smartclient name.
        /// </summary>
        Unspecified = 0,
        SmartClient = 1,
        Newlook = 2,
        Enterprise = 3,
        ObderioStandard = 4,
        ObderioEnterprise = 5,
        ObderioDeveloper = 6,
        Soarchitect = 7,
        LiteClient = 8,
        FtpClient = 16,
        Insights = 60,

        // Members the other parts use. Where a name stands for one of the products above
        // (the edition values the licence file stores in user field 5), it is an alias of it.
        None = Unspecified,
        Unknown = -1,
        Standard = Newlook,
        IlookSmartClient = SmartClient,
        IlookLiteClient = LiteClient,
        IlookStandard = ObderioStandard,
        Ilook = ObderioEnterprise,
        IlookDeveloper = ObderioDeveloper,
        Server = ObderioStandard,
        Developer = ObderioDeveloper,
        SoarchitectSDK = Soarchitect,
        LOOKClient = LiteClient,
        LOOKDesigner = SmartClient,
        DeveloperTrial = 20,
        HostLicMgr = 21,
        Host = 22,
        LODCWizard = 23,
        Unattended = 24,
        Client = 25,
        SmartFrame = 26,
        Smartframe = SmartFrame,
        Runtime = 27,
        RUNTIME = Runtime,
        RuntimeDeployed = 28,
        RuntimeHidden = 29,
        Studio = 30,
        SmartUi = 31,
        Development = 32,
        SmartClientDeveloper = 33,
        DeveloperCommunity = 34,
        Professional = 35,
        eChrome = 36,

        // The web server (040) combines these into one licence.
        Web = 0x100,
        BrowserInterface = 0x200,
        WebInterface = 0x400
    }
}
