/*
 * Implements the server edition's local license, deriving feature permissions from the product
 * type stored in the license file. The product type and the allowed thin-client session count are
 * read from license file variables. InternalApplyUnlockCode writes both after decrypting and
 * checking an unlock code, then regenerates the registration code. Most feature checks throw
 * LicenseException once the license has expired, while the edition checks, the fixed-false license
 * kinds and ProductName never do.
 */
using ixrinia.Utilities;
using ixrinia.Resources;
using ixrinia.Version;

namespace ixrinia.License
{
   public class ObdeRioLicense : LocalLicense, IServerLocalLicense
   {
      public ObdeRioLicense()
         : base(ProductType.Server)
      {
      }

      #region IServerLocalLicense Members

      public override ProductType ExecutingProductType
      {
         get { return GetExecutingProductType(); }
      }

      /// <summary>
      /// Falls back to the base value when the stored number is not a defined ProductType, for
      /// example when an unlock code stored a last digit with no matching enum member.
      /// </summary>
      private ProductType GetExecutingProductType()
      {
         int pt = LicenseFile.GetVarNum(SKGETVARNUM.SKNNLPT);
         if (!System.Enum.IsDefined(typeof(ProductType), pt))
            return base.ExecutingProductType;

         return (ProductType)pt;
      }

      /// <summary>
      /// Only Standard edition is refused; every other product type, Developer included, is
      /// allowed.
      /// </summary>
      public override bool Is3270SupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return !IsStandardEdition;
         }
      }

      public override bool IsDatabaseSupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return true;
         }
      }

      public override bool IsDDESupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return false;
         }
      }

      public virtual bool IsDeveloperEdition
      {
         get { return ExecutingProductType == ProductType.Developer; }
      }

      public override bool IsDLLSupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return true;
         }
      }

      public virtual bool IsEnterpriseEdition
      {
         get { return ExecutingProductType == ProductType.Enterprise; }
      }

      public override bool IsFTPSupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return true;
         }
      }

      public override bool IsLiteclientLicense
      {
         get { return false; }
      }

      public override bool IsOfflineSupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return false;
         }
      }

      public override bool IsRPCSupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return true;
         }
      }

      public override bool IsScriptEditingAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return false;
         }
      }

      public override bool IsScriptExecutionAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return true;
         }
      }

      public override bool IsSmartClientLicense
      {
         get { return false; }
      }

      public virtual bool IsStandardEdition
      {
         get { return ExecutingProductType == ProductType.Standard; }
      }

      public override bool IsSoarchitectLicense
      {
         get { return false; }
      }

      public override bool IsWebServiceEditingAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            return false;
         }
      }

      public override bool IsWebServiceSupportAllowed
      {
         get
         {
            if (IsExpired)
               throw new LicenseException();
            if (IsStandardEdition)
               return false;
            return true;
         }
      }

      /// <summary>
      /// Any type other than Enterprise or Developer, including DeveloperTrial, gets the Standard
      /// name.
      /// </summary>
      public override string ProductName
      {
         get
         {
            if (IsEnterpriseEdition)
               return StringResource.Load<Strings>(Strings.ProductTypeNameEnterprise);
            else if (IsDeveloperEdition)
               return StringResource.Load<Strings>(Strings.ProductTypeNameDeveloper);
            else
               return StringResource.Load<Strings>(Strings.ProductTypeNameStandard);
         }
      }

      /// <summary>
      /// Unlike the feature checks, expiry yields 0 sessions rather than an exception.
      /// </summary>
      public virtual int ThinClientAllowedSessions
      {
         get
         {
            if (IsExpired)
               return 0;
            return LicenseFile.GetVarNum(SKGETVARNUM.SKNNLESS);
         }
      }
      #endregion

      #region ILocalLicense Members

      public override bool ApplyUnlockCode(string unlockCode)
      {
         return InternalApplyUnlockCode(unlockCode);
      }

      private bool InternalApplyUnlockCode(string unlockCode)
      {
         // An error recorded earlier by the license is rethrown before any decryption is
         // attempted.
         if (LastException != null)
            throw LastException;

         Encryption encryption = new Encryption(LicenseKey.Key);
         byte[] codeBytes = null;
         try
         {
            // A decryption failure is traced and reported as a rejected code rather than rethrown.
            codeBytes = encryption.DecryptBytes(unlockCode);
         }
         catch (System.Exception ex)
         {
            DebugSingleton.Trace(LogCategory.License, "Entered unlock code and resulting a failure. {0}\n{1}", ex.Message, ex.StackTrace);
            return false;
         }

         // The decrypted code must be exactly 12 bytes; bytes 6-7 and 10-11 are not read here.
         if (codeBytes.Length != 12)
            return false;

         // Bytes 0-3 form a little-endian 32-bit value, e.g. 01 02 00 00 gives 0x0201 = 513; a top
         // byte of 0x80 or more makes it negative, and only zero is rejected.
         int newlkcode = codeBytes[0];
         newlkcode += (codeBytes[1] << 8);
         newlkcode += (codeBytes[2] << 16);
         newlkcode += (codeBytes[3] << 24);

         // Bytes 4-5 and 8-9 are little-endian 16-bit values, each in the range 0 to 65535.
         int newlkvarnum = codeBytes[4];
         newlkvarnum += (codeBytes[5] << 8);

         int newlksessnum = codeBytes[8];
         newlksessnum += (codeBytes[9] << 8);

         if (newlkcode == 0)
            return false;

         // The last decimal digit is the product type and the rest is the value passed to
         // NEncrypt: 1234 gives product type 4 and 123.
         int newlkff = newlkvarnum % 10;
         int newlkprodrand = newlkvarnum / 10;

         int lastsessionnum = LicenseFile.GetVarNum(SKGETVARNUM.SKCPSESSIONNO);

         // A zero prefix skips NEncrypt and passes 0 to TCode.
         int newlkprodxor = (newlkprodrand != 0) ? LicenseFile.NEncrypt(newlkprodrand, LicenseKey.RegKey2Seed) : 0;
         int date2val = 0;
         // TCode checks the code against the last session number and the computer number; zero
         // means rejected, and since nothing has been written yet the license stays unchanged.
         int retcpcode = LicenseFile.TCode(newlkcode, newlkprodxor, lastsessionnum, LicenseFile.CPCompNo, ref date2val);
         if (retcpcode == 0)
            return false;

         // Only results 19 through 24 replace the stored session number with TCSessionCode.
         if (retcpcode >= 19 && retcpcode <= 24)
            LicenseFile.SetVarNum(SKGETVARNUM.SKCPSESSIONNO, LicenseFile.TCSessionCode);

         // These writes replace the session count and product type that the properties above read,
         // so permissions change at once.
         LicenseFile.SetVarNum(SKGETVARNUM.SKNNLESS, newlksessnum);
         LicenseFile.SetVarNum(SKGETVARNUM.SKNNLPT, newlkff);
         this.RegistrationCode = GenerateRegistrationNumber();

         return true;
      }

      #endregion

      #region LocalLicense Overrides

      /// <summary>
      /// A new LicenseKeyInfo is built on every read; its Key feeds Encryption and RegKey2Seed
      /// feeds NEncrypt in the unlock path.
      /// </summary>
      protected override LicenseKeyInfo LicenseKey
      {
         get
         {
            return new LicenseKeyInfo()
            {
               Name = "obderio11.lsf",
               Key = "treehugger",
               Seed = 91020,
               RegKey2Seed = 3939,
               Alias1 = "BEMEHQSP.ocx",
               Alias2 = "{9b0c0f14-9888-4837-8bb6-309fc7e7b809}",
               Alias3 = "{5c783-cde3403c-7582-4ab2-bf32-f895eb1a7b00}"
            };
         }
      }

      protected override string GenerateRegistrationNumber()
      {
         // The version number is scaled by 100 and rounded, so 9.5 becomes 950, which D4 pads to
         // 0950.
         int vNum = (int)System.Math.Round(NewlookVersion.NLVERSIONNUMBER * 100);

         // The result reads as version, computer number and session value joined by hyphens, e.g.
         // 0950-<computer number>-<session value>.
         return string.Format("{0:D4}-{1}-{2}", vNum, LicenseFile.CPCompNo, this.UpdateSessionNumber());
      }

      #endregion
   }
}
