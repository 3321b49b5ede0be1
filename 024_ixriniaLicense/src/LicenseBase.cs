#nullable enable

using ixrinia.Resources;
using ixrinia.Utilities;
using System;

namespace ixrinia.License
{
    /// <summary>
    /// LicenseBase class
    /// </summary>
    public abstract class LicenseBase : ILicense
    {
        /// <summary>
        /// Display names returned by GetProductName. The liteclient and smartclient names come from
        /// string resources when the type is first used.
        /// </summary>
        public static readonly string Unspecified = "Unspecified";
        public static readonly string NewlookDeveloper = "Newlook Developer";
        public static readonly string NewobdeRio = "Newlook Server";
        public static readonly string NewlookLiteclient =
            StringResource.Load(Strings.NEWLOOKLITECLIENT);
        public static readonly string NewlookSmartclient =
            StringResource.Load(Strings.NEWLOOKSMARTCLIENT);

        public static readonly string Insights = "Insights";

        public abstract bool IsValid { get; }
        public abstract bool IsEvaluation { get; }

        /// <summary>
        /// Returns TRUE if the license is registered against a host
        /// </summary>
        public abstract bool IsRegistered { get; }

        /// <summary>
        /// Returns TRUE if a client has requested a license from the Host
        /// </summary>
        public abstract bool IsRequested { get; }

        /// <summary>
        /// Returns TRUE if the license is a client license, FALSE otherwise
        /// </summary>
        public abstract bool IsClientLicense { get; }

        /// <summary>
        /// Returns TRUE if the license is a host license, FALSE otherwise
        /// </summary>
        public abstract bool IsHostLicense { get; }

        /// <summary>
        /// Returns TRUE if the license is expired
        /// </summary>
        public abstract bool IsExpired { get; }

        /// <summary>
        /// Returns the number of days until the license expires
        /// </summary>
        public abstract int DaysUntilExpiry { get; }

        /// <summary>
        /// Request a license checkout from the host
        /// </summary>
        public abstract void Request();

        /// <summary>
        /// Releases a license checkout back to the host
        /// </summary>
        public abstract void Release();

        /// <summary>
        /// Checks to see the license is OK for the client
        /// </summary>
        /// <returns></returns>
        public abstract bool Check();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="executingProductType"></param>
        protected LicenseBase(ProductType executingProductType)
        {
            // Fixed at construction. ProductName and the default Is*License flags all derive from
            // it.
            ExecutingProductType = executingProductType;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~LicenseBase()
        {
            // The finalizer passes false, so overrides must touch only unmanaged state on that
            // path.
            Dispose(false);
        }

        /// <summary>
        /// Product name
        /// </summary>
        public virtual string ProductName
        {
            // Subclasses may override this with a fixed name, as InsightLicense does.
            get => GetProductName(ExecutingProductType);
        }

        /// <summary>
        /// Returns the product name for the given product type
        /// </summary>
        /// <param name="productType">Product type</param>
        /// <returns>Product name</returns>
        public static string GetProductName(ProductType productType)
        {
            // The three Obderio editions share one name. Any type not listed, such as
            // SmartClient, Newlook, Enterprise or FtpClient, falls through to the smartclient
            // name.
            switch (productType)
            {
                case ProductType.Unspecified:
                    return Unspecified;
                case ProductType.ObderioStandard:
                case ProductType.ObderioEnterprise:
                case ProductType.ObderioDeveloper:
                    return NewobdeRio;
                case ProductType.Soarchitect:
                    return NewlookDeveloper;
                case ProductType.LiteClient:
                    return NewlookLiteclient;
                case ProductType.Insights:
                    return Insights;
                default:
                    return NewlookSmartclient;
            }
        }

        public string ProductNameBold {
            // Always empty, so a split display shows the whole name in the non-bold part.
            get => String.Empty;
        }

        public string ProductNameNonBold
        {
            get => ProductName;
        }

        /// <summary>
        /// Is liteclient license
        /// </summary>
        public virtual bool IsLiteclientLicense => ExecutingProductType == ProductType.LiteClient;

        /// <summary>
        /// Is smart client license
        /// </summary>
        public virtual bool IsSmartClientLicense => ExecutingProductType == ProductType.SmartClient;

        /// <summary>
        /// Is SOArchitect license
        /// </summary>
        public virtual bool IsSoarchitectLicense => ExecutingProductType == ProductType.Soarchitect;

        /// <summary>
        /// Returns TRUE if this license authorises software designer functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDesignerLicense
        {
            get
            {
                // Every feature check below throws LicenseException when the license is expired,
                // instead of returning false. The expiry test runs before the product test, so
                // callers must catch the exception. A license reporting IsExpired true fails every
                // check, even if Check returns true.
                if (IsExpired)
                    throw new LicenseException();

                // Designer, developer API, browsing, editing and script editing features need the
                // Soarchitect product.
                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises developer API functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDeveloperApiLicense
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// The 3270 screen scraping supports use
        /// </summary>
        public virtual bool Is3270SupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                // Allowed for every product except the liteclient, including Unspecified.
                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises database functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDatabaseSupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises database browsing functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDatabaseBrowsingAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                // Browsing needs Soarchitect, while plain database support only excludes the
                // liteclient.
                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises database editing functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDatabaseEditingAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises DDE functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDDESupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises external DLL functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsDLLSupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises FTP functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsFTPSupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises offline functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsOfflineSupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises RPC functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsRPCSupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Executing product type
        /// </summary>
        public virtual ProductType ExecutingProductType { get; }

        /// <summary>
        /// Returns TRUE if this license authorises script execution functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsScriptExecutionAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises script editing and debugging functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsScriptEditingAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises web service functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsWebServiceSupportAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return !IsLiteclientLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises web service browsing functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsWebServiceBrowsingAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises web service editing functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsWebServiceEditingAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Returns TRUE if this license authorises transaction editing functionality, False
        /// otherwise.
        /// </summary>
        public virtual bool IsTransactionEditingAllowed
        {
            get
            {
                if (IsExpired)
                    throw new LicenseException();

                return IsSoarchitectLicense;
            }
        }

        /// <summary>
        /// Standard dispose pattern: Dispose(true) runs first, then the finalizer is suppressed, so
        /// cleanup runs once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here. Overrides should free managed objects only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }
    }
}
