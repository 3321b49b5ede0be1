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
        Insights = 60
    }
}
