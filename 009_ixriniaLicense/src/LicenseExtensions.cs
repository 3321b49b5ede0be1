namespace ixrinia.License
{
    /// <summary>
    /// The <see cref="LicenseExtensions"/> class is just a
    /// helper class to implement <see cref="ILicense"/> extension.
    /// </summary>
    public static class LicenseExtensions
    {
        /// <summary>
        /// This calculates a <see cref="LicenseFlags"/> <see cref="System.Enum"/>
        /// of available flags derived from <paramref name="license"/>.
        /// </summary>
        /// <remarks>
        /// Partial presentation of the type <see cref="ILicense"/> is
        /// calculated based on the <see cref="ProductType"/> value.
        /// </remarks>
        /// <param name="license"></param>
        /// <returns></returns>
        public static LicenseFlags Flags(this ILicense license)
        {
            // A local copy of the product type, so the mapping below does not touch the licence.
            ProductType productType = license.ExecutingProductType;
            LicenseFlags flags = 0;

            // A host licence is always both requested and host, independent of the product.
            if (license is IHostLicense)
                flags |= LicenseFlags.REQUESTED | LicenseFlags.HOST;

            // The licence manager and host processes take the same flags as the SDK.
            if (productType == ProductType.HostLicMgr || productType == ProductType.Host)
                productType = ProductType.SoarchitectSDK;

            switch (productType)
            {
                case ProductType.LOOKClient:
                    flags |= LicenseFlags.LITECLIENT;
                    break;
                case ProductType.LOOKDesigner:
                    flags |= LicenseFlags.SMARTCLIENT;
                    break;
                case ProductType.SoarchitectSDK:
                    flags |= LicenseFlags.SOARCHITECT;
                    flags |= LicenseFlags.DEVELOPERAPI;
                    break;
                case ProductType.LODCWizard:
                    flags |= LicenseFlags.LITECLIENT;
                    break;
                // Unknown product types add no product flags, leaving only the host flags, if any.
                default:
                    break;
            }

            return flags;
        }
    }
}
