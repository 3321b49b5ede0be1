using ixrinia.License.ProtectionPlus;
using ixrinia.Utilities.Logging;

namespace ixrinia.License
{
    /// <summary>
    /// The client's local licence under its older name (019 LicenseModule registers it when
    /// Features.UseNativeLocalLicense is off). ProtectionPlusLocalLicense is the same licence in
    /// its newer form, so this class adds nothing to it.
    /// </summary>
    public class LocalLicense : ProtectionPlusLocalLicense
    {
        public LocalLicense(ProductType executingProductType, ILoggerFactory loggerFactory)
            : base(executingProductType, loggerFactory)
        {
        }
    }
}
