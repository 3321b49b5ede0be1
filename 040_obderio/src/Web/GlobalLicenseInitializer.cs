/*
 * Chooses the product type from the process command line and builds a license factory that
 * supports only a local protection license. It then installs the resulting developer license in
 * LicenseSingleton and writes the version to the trace.
 */
#region

using System;
using ixrinia.License;
using ixrinia.Utilities;

#endregion

namespace obderio.Web
{
    internal class GlobalLicenseInitializer
    {
        internal static void InitializeLicense()
        {
            var args = Environment.GetCommandLineArgs();
            var defaultLicense = ProductType.Web | ProductType.BrowserInterface | ProductType.WebInterface;

            // The first matching flag, compared case-insensitively, wins. "-enterprise" drops
            // WebInterface, "-newlook" keeps only BrowserInterface, and with neither flag all
            // three types stay.
            foreach (var arg in args)
            {
                if (string.Compare(arg, "-enterprise", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    defaultLicense = ProductType.Web | ProductType.BrowserInterface;
                    break;
                }

                if (string.Compare(arg, "-newlook", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    defaultLicense = ProductType.BrowserInterface;
                    break;
                }
            }

            // The other two license creators throw NotSupportedException if they are ever asked
            // for a license.
            var licenseFactory = new LicenseFactory(new Registry(),
                            LicenseFactory.CreateProtectionPlusLocalLicense, productType => { throw new NotSupportedException(); }, productType => { throw new NotSupportedException(); });

            var license = new ObdeRioDeveloperLicense(defaultLicense, licenseFactory);
            LicenseSingleton.License = license;
            new VersionInformation(license).WriteVersionToTrace();
        }
    }
}
