/*
 * Decides which kind of license a product gets and builds it through delegates supplied at
 * construction. CreateLicense reads the edition string from the current user's registry through
 * GetRegistryEdition, which falls back to earlier minor versions when the 11.1 key has no value. A
 * Registered or Evaluation edition yields a requested local license if it is valid, or if it has
 * expired and the product is a developer type. A Host edition yields a host license, and every
 * other outcome gives developer products a NullLicense and the rest a host license. The
 * parameterless overloads use the product type passed to the constructor.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.License
{
    /// <summary>
    /// Creates the license for a product type.
    /// </summary>
    public class LicenseFactory : ILicenseFactory
    {

        #region Constants  

        /// <summary>
        /// GetRegistryEdition probes older versions by replacing the \11.1\ segment of this path,
        /// so that segment must stay in step with the forReplace constant there.
        /// </summary>
        public const string RegkeyLicense = @"Software\ixrinia\newlook\11.1\License";
        public const string RegvalEdition = @"Edition";

        /// <summary>
        /// Edition values are matched as case-sensitive substrings, and Registered or Evaluation is
        /// tested before Host.
        /// </summary>
        public const string EditionRegistered = @"Registered";
        public const string EditionEvaluation = @"Evaluation";
        public const string EditionHost = @"Host";
        #endregion

        #region Declarations
        private readonly ProductType m_ProductType;
        private readonly IRegistry m_Registry;
        private readonly ILogger m_Logger;
        private readonly Func<ProductType, ILocalLicense> m_LocalLicenseFunc;
        private readonly Func<ProductType, IHostLicense> m_HostLicenseFunc;
        private readonly Func<ProductType, IDeveloperHostLicense> m_DeveloperFuncHostLicenseFunc;
        #endregion
        
        #region Events
        /// <summary>
        /// Raised only when CreateLocalLicense catches an exception.
        /// </summary>
        public virtual event EventHandler<CreateLicenseErrorEventArgs> CreateLicenseError;
        #endregion
        
        #region Properties

        /// <summary>
        /// These two values feed only the fallback search in GetRegistryEdition; the first lookup
        /// always uses the fixed 11.1 key, and MinorVersion must parse as an integer once that
        /// search runs.
        /// </summary>
        public string MajorVersion { get; set; } = "11";
        public string MinorVersion { get; set; } = "1";

        #endregion

        #region Constructors
        public LicenseFactory(
            ProductType productType,
            IRegistry registry,
            ILoggerFactory loggerFactory,
            Func<ProductType, ILocalLicense> localLicenseFunc,
            Func<ProductType, IHostLicense> hostLicenseFunc,
            Func<ProductType, IDeveloperHostLicense> developerHostLicenseFunc)
        {
            m_ProductType = productType;
            m_Registry = registry;
            m_Logger = loggerFactory.CreateLogger(LogCategory.LicenseManager);
            m_LocalLicenseFunc = localLicenseFunc;
            m_HostLicenseFunc = hostLicenseFunc;
            m_DeveloperFuncHostLicenseFunc = developerHostLicenseFunc;
        }

        /// <summary>
        /// A factory for callers that give the product type with each call (CreateLicense(ProductType),
        /// CreateLocalLicense(ProductType)); it logs through DebugSingleton.LoggerFactory.
        /// </summary>
        public LicenseFactory(
            IRegistry registry,
            Func<ProductType, ILocalLicense> localLicenseFunc,
            Func<ProductType, IHostLicense> hostLicenseFunc,
            Func<ProductType, IDeveloperHostLicense> developerHostLicenseFunc)
            : this(ProductType.Unspecified, registry, DebugSingleton.LoggerFactory, localLicenseFunc, hostLicenseFunc, developerHostLicenseFunc)
        {
        }
        #endregion

        /// <summary>
        /// The client's local licence file (Protection PLUS), for the local licence function of a
        /// factory.
        /// </summary>
        public static ILocalLicense CreateProtectionPlusLocalLicense(ProductType productType)
        {
            // Its signature matches the local license delegate, so it can be passed as
            // localLicenseFunc.
            return new ProtectionPlus.ProtectionPlusLocalLicense(productType, DebugSingleton.LoggerFactory);
        }

        #region methods
        /// <summary>
        /// With the registry-only constructor this is ProductType.Unspecified.
        /// </summary>
        public IHostLicense CreateHostLicense() => CreateHostLicense(m_ProductType);

        public IHostLicense CreateHostLicense(ProductType productType)
        {
            m_Logger.Info($"Creating 'Host' license for 'ProductType'='{productType}'.");
            // Exceptions from the delegate are not caught here and reach the caller, unlike in
            // CreateLocalLicense.
            IHostLicense license = m_HostLicenseFunc(productType);
            m_Logger.Info($"Created 'Host' license for 'ProductType'='{productType}'.");

            return license;
        }

        public IDeveloperHostLicense CreateDeveloperHostLicense() => CreateDeveloperHostLicense(m_ProductType);

        public IDeveloperHostLicense CreateDeveloperHostLicense(ProductType productType)
        {
            m_Logger.Info($"Creating 'Host' license for 'ProductType'='{productType}'.");
            IDeveloperHostLicense license = m_DeveloperFuncHostLicenseFunc(productType);
            m_Logger.Info($"Created 'Host' license for 'ProductType'='{productType}'.");

            return license;
        }

        public ILocalLicense CreateLocalLicense() => CreateLocalLicense(m_ProductType);

        public ILocalLicense CreateLocalLicense(ProductType productType)
        {
            m_Logger.Info($"Creating 'Local' license for 'ProductType'='{productType}'.");
            // Any exception from the delegate, including one from reading RegistrationCode on its
            // result, is logged, raised as CreateLicenseError and turned into a NullLocalLicense
            // carrying the message, so the caller still receives a license object.
            try
            {
                ILocalLicense license = m_LocalLicenseFunc(productType);

                m_Logger.Info($"Created 'Local' license for 'RegistrationCode='{license.RegistrationCode}'.");
                return license;
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, $"Creation of 'Local' license for 'ProductType='{productType}' failed.");
                OnCreateLicenseError(ex);

                return new NullLocalLicense(productType, $"Error: {ex.Message}");
            }
        }

        public ILicense CreateLicense() => CreateLicense(m_ProductType);

        public ILicense CreateLicense(ProductType productType)
        {
            // The registry is read again on every call, and nothing is cached.
            string regEdition = GetRegistryEdition(MajorVersion, MinorVersion);
            m_Logger.Info($"Registered license edition='{regEdition}'.");
            
            // A null or blank edition, for example when neither the 11.1 key nor any earlier
            // minor-version key exists, goes straight to the fallback at the end.
            if (!string.IsNullOrWhiteSpace(regEdition))
            {
                // local licenses
                if (regEdition.IndexOf(EditionRegistered, StringComparison.Ordinal) >= 0
                    || regEdition.IndexOf(EditionEvaluation, StringComparison.Ordinal) >= 0)
                {
                    ILocalLicense localLicense = CreateLocalLicense(productType);
                    try
                    {
                        // IsValid and IsExpired are read only after Request; an exception from any
                        // of them is logged and the code falls through to the fallback below.
                        localLicense.Request();
                        if (localLicense.IsValid)
                            return localLicense;

                        // A license that is neither valid nor expired, or an expired one for a
                        // non-developer product, also falls through.
                        if (localLicense.IsExpired)
                        {
                            m_Logger.Warn($"The 'Local' license for 'RegistrationCode='{localLicense.RegistrationCode}' has expired.");

                            // Important a IDeveloperLicense........!!!!!!!!
                            if (productType.IsDeveloper())
                                return localLicense;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Error(ex);
                    }
                }
                // host license
                else if (regEdition.IndexOf(EditionHost, StringComparison.Ordinal) >= 0)
                {
                    return CreateHostLicense(productType);
                }
            }

            // Example: a developer product whose local license was not usable gets a NullLicense
            // here, while any other product type is switched to a host license.
            if (productType.IsDeveloper())
                return new NullLicense(productType);

            m_Logger.Info("Switching to 'host' license.");
            return CreateHostLicense(productType);
        }

        public string GetRegistryEdition(string majorVersion, string minorVersion)
        {
            // Null is returned when neither the 11.1 key nor any earlier minor-version key holds
            // the value.
            string value = null;
            if (m_Registry.TryGetValue(RegistrySection.HKEY_CURRENT_USER, RegkeyLicense,
                RegvalEdition, RegistryType.REG_SZ, out object objValue))
            {
                value = (string)objValue;
            }
            else
            {
                // search down for installed version
                for (int i = int.Parse(minorVersion) - 1; i >= 0; i--)
                {
                    // Example: with MajorVersion 11 and MinorVersion 3 the keys tried are
                    // ...\11.2\..., then ...\11.1\... and ...\11.0\...; with MinorVersion 0 the
                    // loop does not run.
                    string regLicverKey = $@"\{majorVersion}.{i}\";
                    const string forReplace = @"\11.1\";
                    // If RegkeyLicense does not contain forReplace, Replace returns it unchanged
                    // and the same key is probed again.
                    string regKeyLicense = RegkeyLicense.Replace(forReplace, regLicverKey);
                    
                    if (m_Registry.TryGetValue(RegistrySection.HKEY_CURRENT_USER, regKeyLicense,
                        RegvalEdition, RegistryType.REG_SZ, out objValue))
                    {
                        value = (string)objValue;
                        // Stopping here keeps the value of the highest lower minor version that
                        // has one.
                        break;
                    }
                }
            }

            return value;
        }
        #endregion

        #region events
        private void OnCreateLicenseError(Exception ex)
        {
            // Handlers run synchronously, before CreateLocalLicense returns its NullLocalLicense.
            CreateLicenseError?.Invoke(this, new CreateLicenseErrorEventArgs(ex));
        }
        #endregion
    }
}
