namespace ixrinia.License.ProtectionPlus
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using ixrinia.Resources;
    using ixrinia.Version;
    using ixrinia.Utilities.Logging;
    using ixrinia.Utilities;
    using System.Globalization;
    using Microsoft.Win32;

    /// <summary>
    /// Represents the Local license.  Uses the ProtectionPlus SDK for the license check.
    /// </summary>
    public class ProtectionPlusLocalLicense : LicenseBase, ILocalLicense
    {
        /// <summary>
        /// Flags used in the IsValid method.
        /// </summary>
        [Flags]
        private enum LicenseFlags : uint
        {
            /// <summary>
            ///  the LIC_EXPIRED.
            /// </summary>
            LIC_EXPIRED = 1,
            /// <summary>
            ///  the LIC_EVALUATION.
            /// </summary>
            LIC_EVALUATION = 2,
            /// <summary>
            ///  the LIC_REGISTERED.
            /// </summary>
            LIC_REGISTERED = 4,
            /// <summary>
            ///  the LIC_REQUESTED.
            /// </summary>
            LIC_REQUESTED = 16,
            /// <summary>
            ///  the LIC_HOST.
            /// </summary>
            LIC_HOST = 0x010000,
            /// <summary>
            ///  the LIC_CLIENT.
            /// </summary>
            LIC_CLIENT = 0x020000,
            /// <summary>
            ///  the LIC_LITECLIENT.
            /// </summary>
            LIC_LITECLIENT = 0x080000,
            /// <summary>
            ///  the LIC_SMARTCLIENT.
            /// </summary>
            LIC_SMARTCLIENT = 0x100000,
            /// <summary>
            ///  the LIC_STANDARD.
            /// </summary>
            LIC_STANDARD = 0x200000,
            /// <summary>
            ///  the LIC_ENTERPRISE.
            /// </summary>
            LIC_ENTERPRISE = 0x400000,
            /// <summary>
            ///  the LIC_SOARCHITECT.
            /// </summary>
            LIC_SOARCHITECT = 0x800000,
            /// <summary>
            ///  the LIC_DEVELOPERAPI.
            /// </summary>
            LIC_DEVELOPERAPI = 0x40000000
        }

        /// <summary>
        /// This is the client license file. Derived classes pass their own key information through
        /// the protected constructor.
        /// </summary>
        private static LicenseKeyInfo LicenseKey =>
            new LicenseKeyInfo
            {
                Name = "nl110.tsf",
                Key = "<client-license-file-password>",
                Seed = 91020,
                RegKey2Seed = 0x0F63,
                Alias1 = "CANNEOSR.ocx",
                Alias2 = "{aea3c78d-15e2-4c02-ac46-cb4e2b6ced45}",
                Alias3 = "{67525-1f7db148-28f5-4516-9e72-e643f74e26d4}"
            };

        /// <summary>
        /// Flags is rebuilt from scratch by every SetupLicenseFlags call.
        /// </summary>
        private LicenseFlags Flags { get; set; }

        private string m_RegistrationCode;

        /// <summary>
        /// This is set only when opening the file fails. Public operations rethrow it, while
        /// IsValid just reports false.
        /// </summary>
        protected Exception LastException { get; private set; }

        /// <summary>
        /// Gets the license file.
        /// </summary>
        /// <value>The license file.</value>
        protected ProtectionPlusFile LicenseFile { get; }

        private ILogger Logger { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectionPlusLocalLicense" /> class.
        /// </summary>
        public ProtectionPlusLocalLicense(ProductType executingProductType, ILoggerFactory loggerFactory)
			:
			this(executingProductType, LicenseKey, loggerFactory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtectionPlusLocalLicense" /> class.
		/// </summary>
		/// <param name="licenseKeyInfo">The license key information.</param>
		/// <param name="executingProductType">Type of the executing product.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		protected ProtectionPlusLocalLicense(ProductType executingProductType, LicenseKeyInfo licenseKeyInfo, ILoggerFactory loggerFactory)
            : base(executingProductType)
        {
            Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.License);

            // Password is assigned before LFName, because the LFName setter opens the file and
            // needs the password.
            LicenseFile = new ProtectionPlusFile
            {
                UseEZTrigger = true,
                TCSeed = licenseKeyInfo.Seed,
                TCRegKey2Seed = licenseKeyInfo.RegKey2Seed,
                Password = licenseKeyInfo.Key,
                LFName = GetLicensePath(licenseKeyInfo),
            };

            // The constructor never throws on an open failure; it defers the error through
            // LastException.
            if (LicenseFile.LastErrorNumber != ProtectionPlusFile.Success)
            {
                LastException = new LocalLicenseException(String.Format("Unable to open license file - {0} ({1})", LicenseFile.LastErrorString, LicenseFile.LastErrorNumber), LicenseFile.LastErrorNumber);
            }

            int aliasLookFlags = 15;
            // Both aliases are added only after the open attempt, since they attach through the
            // file handle.
            LicenseFile.LFAlias(licenseKeyInfo.Alias2, aliasLookFlags, SKLFTYPES.REGISTRY, licenseKeyInfo.Key);
            LicenseFile.LFAlias(licenseKeyInfo.Alias3, aliasLookFlags, SKLFTYPES.REGISTRY, licenseKeyInfo.Key);

            // Flags are computed before the registration code is loaded. LoadRegistrationCode can
            // write a new session code into field 1.
            SetupLicenseFlags(executingProductType);

            var registrationSet = LoadRegistrationCode();
            this.RegistrationCode = registrationSet.RegistrationCode;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            LicenseFile?.Dispose();
        }

        private static string GetLicensePath(LicenseKeyInfo licenseKey)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // The file lives under the machine-wide ProgramData folder, for example
            // ProgramData\Newlook\nl110.tsf.
            return Path.Combine(path, "Newlook", licenseKey.Name);
        }

        /// <summary>
        /// When overridden in a derived class, requests a license.
        /// </summary>
        public override void Request()
        {
            if (LastException != null)
            {
                throw LastException;
            }

            // An open failure takes priority over expiry, so its exception is rethrown first.
            if (IsExpired)
            {
                throw new LicenseException(string.Format(ResourceStrings.CannotRequestALocalLcense, ResourceStrings.LICENSEEXPIRED));
            }
        }

        /// <summary>
        /// When overridden in a derived class, release a license.
        /// </summary>
        public override void Release() { }

        /// <summary>
        /// When overridden in a derived class, validates the license.
        /// </summary>
        public override bool Check()
        {
            return IsValid;
        }

        /// <summary>
        /// When overridden in a derived class, returns true if the current license is valid.
        /// </summary>
        public override bool IsValid => LastException == null && !IsExpired;

        /// <summary>
        /// Returns true if the license IsExpired
        /// </summary>
        public override bool IsExpired => Flags.HasFlag(LicenseFlags.LIC_EXPIRED);

        /// <summary>
        /// Returns true if the license IsEvaluation
        /// </summary>
        public override bool IsEvaluation => Flags.HasFlag(LicenseFlags.LIC_EVALUATION);

        /// <summary>
        /// Returns true if the license IsRegistered
        /// </summary>
        public override bool IsRegistered => Flags.HasFlag(LicenseFlags.LIC_REGISTERED);

        /// <summary>
        /// Returns true if the license IsRequested
        /// </summary>
        public override bool IsRequested => Flags.HasFlag(LicenseFlags.LIC_REQUESTED);

        /// <summary>
        /// Returns true if the license IsClientLicense
        /// </summary>
        public override bool IsClientLicense => Flags.HasFlag(LicenseFlags.LIC_CLIENT);

        /// <summary>
        /// Returns true if the license IsHostLicense
        /// </summary>
        public override bool IsHostLicense => Flags.HasFlag(LicenseFlags.LIC_HOST);

        /// <summary>
        /// Returns the number of days before the existing license will expire.
        /// </summary>
        public override int DaysUntilExpiry
        {
            get
            {
                if (IsExpired)
                {
                    return 0;
                }

                return LicenseFile.DaysLeft;
            }
        }

        /// <summary>
        /// Gets the registration code.
        /// </summary>
        /// <value>The registration code.</value>
        public string RegistrationCode
        {
            get
            {
                return this.m_RegistrationCode;
            }

            protected set
            {
                this.m_RegistrationCode = value;
            }
        }

        /// <summary>
        /// Applies the unlock code.
        /// <para>Updates local license with new unlock code data if valid, otherwise returns false. </para>
        /// </summary>
        /// <param name="unlockCode">The unlock code.</param>
        /// <returns>true if local license updated with new unlock code data</returns>
        public virtual bool ApplyUnlockCode(string unlockCode)
        {
            if (LastException != null)
            {
                throw LastException;
            }

            var registration = LoadRegistrationCode();
            // The registration code is loaded before the input is checked, so an empty session
            // field is filled even when the code is rejected.
            var nCompNo = registration.ComputerNumber;
            var nSession = registration.SessionNumber;
            if (string.IsNullOrWhiteSpace(unlockCode))
            {
                return false;
            }

            // The unlock code must have the form "key1-key2", with both parts nonzero integers.
            string[] codes = unlockCode.Split('-');
            if (codes.Length != 2)
            {
                return false;
            }

            int nRegKey1;
            int nEncRegKey2;
            if (int.TryParse(codes[0], out nRegKey1) == false || int.TryParse(codes[1], out nEncRegKey2) == false || nRegKey1 == 0 || nEncRegKey2 == 0)
            {
                return false;
            }

            // The second key is decrypted with the computer number, tying the code to this
            // machine. A decrypted 12345 gives option 5 and key 1234.
            var nDecryptedRegKey2 = KeyLibAPI.pp_ndecrypt(nEncRegKey2, nCompNo);
            var nRegKey2Options = nDecryptedRegKey2 % 10;
            // Option 7 is accepted for any product; any other option must equal the executing
            // product type.
            if (nRegKey2Options != 7 && nRegKey2Options != (int)ExecutingProductType)
            {
                return false;
            }

            nDecryptedRegKey2 /= 10;
            // The second key is re-encrypted with the file's second-key seed, because the trigger
            // check expects it in that form.
            nEncRegKey2 = nDecryptedRegKey2 == 0 ? 0 : KeyLibAPI.pp_nencrypt(nDecryptedRegKey2, LicenseKey.RegKey2Seed);
            if (KeyLibAPI.pp_eztrig1ex(LicenseFile.getHandle(), nRegKey1, nEncRegKey2, 0, nSession, nCompNo, LicenseKey.Seed, LicenseKey.RegKey2Seed, out var lpTCode, out _) != ProtectionPlusFile.Success)
            {
                return false;
            }

            // Trigger results 19 to 24 clear the session. LoadRegistrationCode below then stores a
            // new session code in its place.
            if (lpTCode >= 19 && lpTCode <= 24)
            {
                nSession = 0;
            }

            // The session and edition are written before the flags are recomputed, so the
            // recomputed flags see the unlocked edition.
            KeyLibAPI.pp_setvarnum(LicenseFile.getHandle(), (int)SKGETVARNUM.SK_VAR_UDEF_NUM_1, nSession);
            KeyLibAPI.pp_setvarnum(LicenseFile.getHandle(), (int)SKGETVARNUM.SK_VAR_UDEF_NUM_5, nRegKey2Options);

            // The edition is also recorded per user in the registry; a null key is skipped.
            using (var registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\ixrinia\\newlook\\11.1\\License"))
            {
                registryKey?.SetValue("Edition", "Registered");
            }

            // The flags are recomputed so that IsRegistered and IsExpired reflect the code just
            // applied.
            SetupLicenseFlags(ExecutingProductType);
            
            var retrieveSet = LoadRegistrationCode();
            this.RegistrationCode = retrieveSet.RegistrationCode;
            return true;
        }

        /// <summary>
        /// The path comes from this class's own license key. A missing file makes File.Delete
        /// return normally, so the method reports success.
        /// </summary>
        public bool DeleteLicenseFile()
        {
            var error = false;
            var licenseFile = GetLicensePath(LicenseKey);
            try
            {
                File.Delete(licenseFile);
            }
            catch(Exception e)
            {
                Logger.Error(e, "Deleting local license unsuccessful");
                error = true;
            }

            return !error;
        }

        private void SetupLicenseFlags(ProductType productType)
        {
            // Every flag is cleared first, so a status that matches no case below leaves the
            // license neither expired nor registered.
            Flags = (LicenseFlags)0x00;

            var lStatus = LicenseFile.GetLicenseType(out var iError);
            // A library error is logged only; the returned status is still evaluated.
            if (iError != ProtectionPlusFile.Success)
            {
                Logger.Error("'GetLicenseType' returned error '{0}'", iError);
            }

            Logger.Info("'GetLicenseType' returned license type '{0}'", lStatus);

            switch (lStatus)
            {
                case ProtectionPlusFile.LicenseActive:
                case ProtectionPlusFile.LicenseRegistered:
                    iError = KeyLibAPI.pp_getvarnum(LicenseFile.getHandle(), (int)SKGETVARNUM.SK_VAR_UDEF_NUM_5, out var lResult);
                    if (iError != ProtectionPlusFile.Success)
                    {
                        Logger.Error("'GetVarNum({0})' returned error '{1}'", (int)SKGETVARNUM.SK_VAR_UDEF_NUM_5, iError);
                    }

                    // Unknown adopts the edition stored in the file, and Lite Client skips the
                    // edition check. Otherwise an executing type above the stored one counts as
                    // expired; for example, running 5 against a stored 3 expires.
                    switch (productType)
                    {
                        case ProductType.Unknown:
                            productType = (ProductType)lResult;
                            break;
                        case ProductType.IlookLiteClient:
                            break;
                        default:
                            if ((int)productType > lResult)
                            {
                                Logger.Info("'Flagging license as expired.");
                                Flags |= LicenseFlags.LIC_EXPIRED;
                            }

                            break;
                    }

                    Logger.Info("'ProductType' is '{0}'", productType);
                    switch (productType)
                    {
                        case ProductType.IlookLiteClient:
                            Flags |= LicenseFlags.LIC_LITECLIENT;
                            break;
                        case ProductType.IlookSmartClient:
                            Flags |= LicenseFlags.LIC_SMARTCLIENT;
                            break;
                        case ProductType.Enterprise:
                            Flags |= LicenseFlags.LIC_ENTERPRISE;
                            break;
                        case ProductType.Soarchitect:
                            Flags |= LicenseFlags.LIC_SOARCHITECT;
                            break;
                        default:
                            Flags |= LicenseFlags.LIC_STANDARD;
                            break;
                    }

                    // Only Standard, Enterprise and Soarchitect get the developer API flag.
                    if (productType == ProductType.Standard || productType == ProductType.Enterprise || productType == ProductType.Soarchitect)
                    {
                        Flags |= LicenseFlags.LIC_DEVELOPERAPI;
                    }

                    // Every active or registered license is flagged as a client license. A
                    // registered status gets the registered flag and any other gets the evaluation
                    // flag.
                    Flags |= LicenseFlags.LIC_CLIENT;
                    if (lStatus == ProtectionPlusFile.LicenseRegistered)
                    {
                        Flags |= LicenseFlags.LIC_REGISTERED;
                    }
                    else
                    {
                        Flags |= LicenseFlags.LIC_EVALUATION;
                    }

                    break;
                // These raw status values are all treated as expired.
                case 0:
                case 3:
                case ProtectionPlusFile.LicenseExpired:
                case 5:
                case 6:
                case 7:
                    Logger.Info("'Flagging license as expired.");
                    Flags |= LicenseFlags.LIC_EXPIRED;
                    break;
            }
        }

        /// <summary>
        /// Loads the registration code.
        /// </summary>
        /// <returns>The registration code, the computer number and the session number.</returns>
        protected (string RegistrationCode, int ComputerNumber, int SessionNumber) LoadRegistrationCode()
        {
            var computerNumber = KeyLibAPI.pp_compno(130, String.Empty, "C");
            KeyLibAPI.pp_getvarnum(LicenseFile.getHandle(), (int)SKGETVARNUM.SK_VAR_UDEF_NUM_1, out var version);
            // On first use there is no session code yet, so one is generated and stored in field 1
            // to keep later codes stable.
            if (version == 0)
            {
                version = KeyLibAPI.pp_cenum();
                KeyLibAPI.pp_setvarnum(LicenseFile.getHandle(), (int)SKGETVARNUM.SK_VAR_UDEF_NUM_1, version);
            }

            // The version is scaled by 100, so 11.1 becomes 1110 and the code reads
            // "1110-computerNumber-session". D4 pads shorter values with zeros to four digits.
            var registrationKey = (int)System.Math.Round(NewlookVersion.NLVERSIONNUMBER * 100);
            var registrationCode = string.Format(
                                                    CultureInfo.CurrentCulture,
                                                    "{0:D4}-{1}-{2}",
                                                    registrationKey,
                                                    computerNumber,
                                                    version);

            return (registrationCode, computerNumber, version);
        }
    }
}
