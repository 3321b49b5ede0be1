namespace ixrinia.License.ProtectionPlus
{
    using System;
    using ixrinia.Utilities;
    using ixrinia.Utilities.Logging;
    using Resources;
    using ixrinia.Version;
    using Microsoft.Win32;

    /// <summary>
    /// Represents the Local license for the LookigGlass
    ///   server.  Utilizes the ProtectionPlus SDK for the
    ///   license check.
    /// </summary>
    public class ObdeRioProctionPlusLicense : ProtectionPlusLocalLicense, IServerLocalLicense
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdeRioProctionPlusLicense"/> class.
        /// </summary>
        public ObdeRioProctionPlusLicense(ILoggerFactory loggerFactory)
			:
			base(ProductType.IlookStandard, LicenseKey, loggerFactory)
        {
        }

        /// <summary>
        /// When overridden in derived classes, returns the license ExecutingProductType of the executing product.
        /// </summary>
        public override ProductType ExecutingProductType => GetExecutingProductType();

        /// <summary>
        /// When overridden in a derived class, returns true if the license has expired.
        /// </summary>
        public override bool IsExpired => LicenseFile.IsExpired;

        /// <summary>
        /// When overridden in a derived class, returns true if the license is registered.
        /// </summary>
        public override bool IsRegistered => LicenseFile.IsRegistered;

        /// <summary>
        /// The edition is read from user-defined field 5. A value that is not a defined
        /// ProductType, including the -1 GetVarNum returns when the read fails, falls back to the
        /// base class's product type.
        /// </summary>
        private ProductType GetExecutingProductType()
        {
            var lookProductType = LicenseFile.GetVarNum(SKGETVARNUM.SK_VAR_UDEF_NUM_5);
            if (!Enum.IsDefined(typeof(ProductType), lookProductType))
            {
                return base.ExecutingProductType;
            }

            return (ProductType)lookProductType;
        }

        /// <summary>
        /// Gets a value indicating whether [3270 support is allowed].
        /// </summary>
        /// <value><c>true</c> if [3270 support is allowed]; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool Is3270SupportAllowed
        {
            get
            {
                // Every feature gate here throws on an expired license instead of returning false,
                // so callers must catch LicenseException or check IsExpired first.
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                // Only the Standard edition is denied 3270 support; every other edition read from
                // field 5 allows it.
                return IsStandardEdition == false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether database support is allowed.
        /// </summary>
        /// <value><c>true</c> if database support is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsDatabaseSupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether DDE support is allowed.
        /// </summary>
        /// <value><c>true</c> if DDE support is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsDDESupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is developer edition.
        /// </summary>
        /// <value><c>true</c> if this instance is developer edition; otherwise, <c>false</c>.</value>
        public virtual bool IsDeveloperEdition => ExecutingProductType == ProductType.IlookDeveloper;

        /// <summary>
        /// Gets a value indicating whether DLL support is allowed.
        /// </summary>
        /// <value><c>true</c> if DLL support is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsDLLSupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enterprise edition.
        /// </summary>
        /// <value><c>true</c> if this instance is enterprise edition; otherwise, <c>false</c>.</value>
        public virtual bool IsEnterpriseEdition => ExecutingProductType == ProductType.Ilook;

        /// <summary>
        /// Gets a value indicating whether FTP support is allowed.
        /// </summary>
        /// <value><c>true</c> if FTP support is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsFTPSupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return true;
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns true if the license is a Lite-Client license.
        /// </summary>
        public override bool IsLiteclientLicense => false;

        /// <summary>
        /// Gets a value indicating whether [offline support is allowed].
        /// </summary>
        /// <value><c>true</c> if [offline support is allowed]; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsOfflineSupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether RPC support is allowed.
        /// </summary>
        /// <value><c>true</c> if RPC support is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsRPCSupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether script editing is allowed.
        /// </summary>
        /// <value><c>true</c> if script editing is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsScriptEditingAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether script execution is allowed.
        /// </summary>
        /// <value><c>true</c> if script execution is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsScriptExecutionAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsSmartClientLicense license.
        /// </summary>
        /// <value><c>true</c> if is smart client license; otherwise, <c>false</c>.</value>
        public override bool IsSmartClientLicense => false;

        /// <summary>
        /// Gets a value indicating whether this instance is standard edition.
        /// </summary>
        /// <value><c>true</c> if this instance is standard edition; otherwise, <c>false</c>.</value>
        public virtual bool IsStandardEdition => ExecutingProductType == ProductType.IlookStandard;

        /// <summary>
        /// Gets a value indicating whether [soarchitect edition].
        /// </summary>
        /// <value><c>true</c> if [soarchitect edition]; otherwise, <c>false</c>.</value>
        public override bool IsSoarchitectLicense => false;

        /// <summary>
        /// Gets a value indicating whether web service editing is allowed.
        /// </summary>
        /// <value><c>true</c> if web service editing is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsWebServiceEditingAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether web service support is allowed.
        /// </summary>
        /// <value><c>true</c> if web service support is allowed; otherwise, <c>false</c>.</value>
        /// <exception cref="LicenseException">license is expired.</exception>
        public override bool IsWebServiceSupportAllowed
        {
            get
            {
                if (IsExpired)
                {
                    throw new LicenseException();
                }

                return IsStandardEdition == false;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets the human readable product name.
        /// </summary>
        public override string ProductName
        {
            get
            {
                if (IsEnterpriseEdition)
                {
                    return StringResource.Load(Strings.ILooksServerEnterpriseEdition);
                }

                // Enterprise is checked first; any edition that is neither Enterprise nor
                // Developer is reported under the Standard name.
                return IsDeveloperEdition ? StringResource.Load(Strings.IObdeRioDeveloperEdition) : StringResource.Load(Strings.ILooksServerStandardEdition);
            }
        }

        /// <summary>
        /// Gets the thin client allowed sessions.
        /// </summary>
        /// <value>
        /// The thin client allowed sessions.
        /// </value>
        public virtual int ThinClientAllowedSessions
        {
            get
            {
                // An expired license grants zero sessions rather than throwing, unlike the feature
                // gates.
                if (IsExpired)
                {
                    return 0;
                }

                const SKGETVARNUM SKSessionAllowVariable = SKGETVARNUM.SK_VAR_UDEF_NUM_3;
                // Field 3 holds the session count written by ApplyUnlockCode. A failed read
                // returns -1, not 0.
                return LicenseFile.GetVarNum(SKSessionAllowVariable);
            }
        }

        /// <summary>
        /// Applies the unlock code.
        /// <para>Updates local license with new unlock code data if valid, otherwise returns false. </para>
        /// </summary>
        /// <param name="unlockCode">The unlock code.</param>
        /// <returns>true if local license updated with new unlock code data</returns>
        public override bool ApplyUnlockCode(string unlockCode)
        {
            // A failure to open the license file in the constructor is stored and rethrown on
            // every later call.
            if (LastException != null)
            {
                throw LastException;
            }

            var lookuppEncrypt = new Encryption(LicenseKey.Key);
            byte[] uippDecryptedStream;
            try
            {
                // A code that cannot be decrypted is logged and rejected without touching the
                // license file.
                uippDecryptedStream = lookuppEncrypt.DecryptBytes(unlockCode);
            }
            catch (Exception ex)
            {
                DebugSingleton.Trace(LogCategory.License, "Entered unlock code resulting in a failure. {0}\n{1}", ex.Message, ex.StackTrace);
                return false;
            }

            // The decrypted block must be exactly 12 bytes; any other length is rejected before
            // any offset is read.
            if (uippDecryptedStream.Length != 12)
            {
                return false;
            }

            // extract correct segments for validation
            int lookdValidCode = uippDecryptedStream[0];
            // Bytes 0 to 3 form a little-endian 32-bit value. For example, bytes 0x10, 0x27, 0x00,
            // 0x00 give 10000. A high byte of 0x80 or more makes the result negative.
            lookdValidCode += uippDecryptedStream[1] << 8;
            lookdValidCode += uippDecryptedStream[2] << 16;
            lookdValidCode += uippDecryptedStream[3] << 24;

            // Bytes 4 and 5 form a little-endian 16-bit value. Bytes 6 and 7 are not read.
            int lookuValidRegKey2 = uippDecryptedStream[4];
            lookuValidRegKey2 += uippDecryptedStream[5] << 8;

            const int LookValidUsageCount = 8;
            // Bytes 8 and 9 form the session count. Bytes 10 and 11 are not read.
            int lookuiValidSessionCount = uippDecryptedStream[LookValidUsageCount];
            lookuiValidSessionCount += uippDecryptedStream[LookValidUsageCount + 1] << 8;

            // not a 'valid' unlock code if it contains zero valid code
            if (lookdValidCode == 0)
            {
                return false;
            }

            // decode validation segments
            int lookdRegistrationKeyOptions = lookuValidRegKey2 % 10;

            // calculate correct inputs for pp_eztrig1 validation function
            lookuValidRegKey2 /= 10;

            // encrypt the second registration key to pass into 'pp_eztrig1'
            var lookdSessionCode = LicenseFile.GetVarNum(SKGETVARNUM.SK_VAR_UDEF_NUM_1);
            // The last decimal digit of the 16-bit value is the edition option and the rest is the
            // second key, so 12345 gives option 5 and key 1234. Because 65535 / 10 is at most
            // 6553, the key always fits NEncrypt's 0..16383 range. A key of 0 is passed as 0
            // without encryption.
            var lookdEncRegKey2 = lookuValidRegKey2 == 0 ? 0 : LicenseFile.NEncrypt(lookuValidRegKey2, LicenseKey.RegKey2Seed);
            // TCode fills this through its ref parameter. Its value is not used afterwards.
            var lookdEzTriggerSessionIndex = 0;

            // perform the trigger code
            var uiTCode = LicenseFile.TCode(lookdValidCode, lookdEncRegKey2, lookdSessionCode, LicenseFile.CPCompNo, ref lookdEzTriggerSessionIndex);

            // not a valid result
            if (uiTCode == 0)
            {
                // A zero trigger result means the code was rejected. Nothing has been written to
                // the file at this point, so the license is unchanged.
                return false;
            }

            // if we are a valid PP version, update our info
            if (uiTCode >= 19 && uiTCode <= 24)
            {
                // Trigger results 19 to 24 store a fresh session code in field 1, so the next
                // registration code differs from the one just used.
                LicenseFile.SetVarNum(SKGETVARNUM.SK_VAR_UDEF_NUM_1, LicenseFile.TCSessionCode);
            }

            // Session count and edition are written before the registration code is rebuilt, so
            // all later reads see the unlocked values.
            LicenseFile.SetVarNum(SKGETVARNUM.SK_VAR_UDEF_NUM_3, lookuiValidSessionCount);
            LicenseFile.SetVarNum(SKGETVARNUM.SK_VAR_UDEF_NUM_5, lookdRegistrationKeyOptions);
            (var newRegistrationCode, _, _) = LoadRegistrationCode();
            RegistrationCode = newRegistrationCode;
            return true;
        }

        /// <summary>
        /// A new instance is built on every access. Name is the file created under the common
        /// application data folder. The seeds must match those used to generate unlock codes, or
        /// every code is rejected.
        /// </summary>
        private static LicenseKeyInfo LicenseKey =>
            new LicenseKeyInfo
            {
                Name = "obderio11.lsf",
                Key = "<server-license-file-password>",
                Seed = 91020,
                RegKey2Seed = 0x0F63,
                Alias1 = "BEMEHQSP.ocx",
                Alias2 = "{9b0c0f14-9888-4837-8bb6-309fc7e7b809}",
                Alias3 = "{5c783-cde3403c-7582-4ab2-bf32-f895eb1a7b00}"
            };
    }
}
