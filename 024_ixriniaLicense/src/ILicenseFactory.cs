#nullable enable

using System;

namespace ixrinia.License
{
    /// <summary>
    /// ILicense factory interface
    /// </summary>
    public interface ILicenseFactory
    {
        /// <summary>
        /// Creates the host license required by a host product
        /// </summary>
        /// <returns></returns>
        IHostLicense CreateHostLicense();

        /// <summary>
        /// Crate developer host license
        /// </summary>
        IDeveloperHostLicense CreateDeveloperHostLicense();

        /// <summary>
        /// Creates a local license
        /// </summary>
        /// <returns></returns>
        ILocalLicense CreateLocalLicense();

        /// <summary>
        /// Creates the appropriate license object from the system registry
        /// </summary>
        /// <returns></returns>
        ILicense CreateLicense();

        /// <summary>
        /// The same choices for the given product type.
        /// </summary>
        ILicense CreateLicense(ProductType productType);

        ILocalLicense CreateLocalLicense(ProductType productType);

        IDeveloperHostLicense CreateDeveloperHostLicense(ProductType productType);

        /// <summary>
        /// Notification of errors when creating licenses.
        /// </summary>
        event EventHandler<CreateLicenseErrorEventArgs> CreateLicenseError;
    }
}
