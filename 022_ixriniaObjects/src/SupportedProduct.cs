namespace ixrinia.Objects
{
    /// <summary>
    /// Specifies the supported product.
    /// </summary>
    public enum SupportedProduct
    {
        /// <summary>
        /// All.
        /// </summary>
        All = 0,
        /// <summary>
        /// Client only.
        /// </summary>
        ClientOnly,
        /// <summary>
        /// Server only.
        /// </summary>
        ServerOnly,
        /// <summary>
        /// Smart client only.
        /// </summary>
        SmartClient,

        // Other names of the values above.
        None = All,
        Nothing = All,
        Client = ClientOnly,
        Server = ServerOnly,

        // Products and editions that fields name; none of them limits a control to client or
        // server, so each has its own value.
        Desktop,
        webaccess,
        Windows,
        Presentation,
        Extra,
        Professional,
        Plugin,
        OSK,
        Newlook,
        IntegratedWindows,
        BlueZone,
        Workstation,
        NewlookV4,
        JavaScreenDropin,
        Enterprise,
        AnyComponentProduct,
        SPProducts,
        Profile,
        NewlookSessionClient,
        Ixrinia,
        DisplayManager,
        AP_SYMPHONY,
        WebStation,
        Web,
        Legacy,
        IWE,
        Html5,
        BeyondScreen,
    }
}
