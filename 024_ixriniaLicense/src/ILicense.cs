/*
 * Describes a license: its product name and kind, per-feature permissions, expiry and registration
 * state, and the Request, Release and Check lifecycle. In LicenseBase every feature getter throws
 * LicenseException once IsExpired is true, while NullLicense overrides them all to return false.
 * LicenseChangedHandler receives the outgoing and incoming license when LicenseProvider.License is
 * replaced.
 */
#nullable enable
using System;

namespace ixrinia.License
{
    /// <summary>
    /// Changed license handler
    /// </summary>
    /// <param name="args"></param>
    public delegate void LicenseChangedHandler(LicenseChangedEventArgs args);

    /// <summary>
    /// ILicense interface
    /// </summary>
    public interface ILicense: IDisposable
    {
        string ProductName { get; }
        string ProductNameBold { get; }
        string ProductNameNonBold { get; }
        bool IsLiteclientLicense { get; }
        bool IsSmartClientLicense { get; }
        bool IsSoarchitectLicense { get; }

        bool IsValid { get; }
        bool IsDesignerLicense { get; }
        bool IsDeveloperApiLicense { get; }
        bool Is3270SupportAllowed { get; }
        bool IsDatabaseSupportAllowed { get; }
        bool IsDatabaseBrowsingAllowed { get; }
        bool IsDatabaseEditingAllowed { get; }
        bool IsDDESupportAllowed { get; }
        bool IsDLLSupportAllowed { get; }
        bool IsFTPSupportAllowed { get; }
        bool IsOfflineSupportAllowed { get; }
        bool IsRPCSupportAllowed { get; }
        bool IsScriptExecutionAllowed { get; }
        bool IsScriptEditingAllowed { get; }
        bool IsWebServiceSupportAllowed { get; }
        bool IsWebServiceBrowsingAllowed { get; }
        bool IsWebServiceEditingAllowed { get; }
        bool IsTransactionEditingAllowed { get; }
        ProductType ExecutingProductType { get; }
        /// <summary>
        /// The implementations here return 99999 for InsightLicense, 0 for NullLicense and -1 for
        /// SingleServerLocalLicense, so a negative value does not by itself mean expired.
        /// </summary>
        int DaysUntilExpiry { get; }
        bool IsExpired { get; }
        bool IsEvaluation { get; }
        bool IsRegistered { get; }
        bool IsRequested { get; }
        bool IsClientLicense { get; }
        bool IsHostLicense { get; }

        /// <summary>
        /// NullLicense throws InvalidOperationException here, so check IsValid before requesting.
        /// </summary>
        void Request();
        void Release();
        /// <summary>
        /// InsightLicense returns IsValid, NullLicense false and SingleServerLocalLicense true.
        /// </summary>
        bool Check();
    }
}
