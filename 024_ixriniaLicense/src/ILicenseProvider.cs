/*
 * Exposes the current license and factory, raising LicenseChanged on each assignment.
 */
namespace ixrinia.License
{
    public interface ILicenseProvider
    {
        ILicense License { get; set; }

        ILicenseFactory? LicenseFactory { get; set; }

        event LicenseChangedHandler LicenseChanged;
    }
}
