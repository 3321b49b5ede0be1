namespace ixrinia.License.ProtectionPlus
{
    using System;
    using System.Text;

    /// <summary>
    /// 
    /// </summary>
    public enum SKGETVARNUM
    {
        /// <summary>
        /// The sk var seria l_ num
        /// </summary>
        SK_VAR_SERIAL_NUM = 1,          /* 'SERIAL_NUM' Serial Number (# of version; used with variable version) */
        /// <summary>
        /// The sk var ex p_ count
        /// </summary>
        SK_VAR_EXP_COUNT,               /* 'EXP_COUNT' ? # of times to run before expiring */
        /// <summary>
        /// The sk var ex p_ limit
        /// </summary>
        SK_VAR_EXP_LIMIT,               /* 'EXP_LIMIT' ? # of times of execution before expiring */
        /// <summary>
        /// The sk var LA n_ count
        /// </summary>
        SK_VAR_LAN_COUNT,               /* 'LAN_COUNT' ? # of LAN users */
        /// <summary>
        /// The sk var LA n_ limit
        /// </summary>
        SK_VAR_LAN_LIMIT,               /* 'LAN_LIMIT' ? # of LAN users allowed */
        /// <summary>
        /// The sk var instal l_ count
        /// </summary>
        SK_VAR_INSTALL_COUNT,           /* 'INSTALL_COUNT' ? # of COMPUTERS CURRENTLY ...
                                         * ... INSTALLED */
        /// <summary>
        /// The sk var instal l_ limit
        /// </summary>
        SK_VAR_INSTALL_LIMIT,           /* 'INSTALL_LIMIT' ? # of COMPUTERS ALLOWED TO
                                         * BE INSTALLED                     */
        /// <summary>
        /// The sk var authorize d_ comps
        /// </summary>
        SK_VAR_AUTHORIZED_COMPS,        /* 'Authorized Computers' */
        /// <summary>
        /// The sk var ude f_ nu m_1
        /// </summary>
        SK_VAR_UDEF_NUM_1,              /* 'USER-DEFINED1' User-defined numeric field 1
                                         * (Last session code) */
        /// <summary>
        /// The sk var ude f_ nu m_2
        /// </summary>
        SK_VAR_UDEF_NUM_2,              /* 'USER-DEFINED2' User-defined numeric field 2
                                         * (General purpose) */
        /// <summary>
        /// The sk var ude f_ nu m_3
        /// </summary>
        SK_VAR_UDEF_NUM_3,              /* 'USER-DEFINED3' User-defined Numeric field 3
                                         * (general purpose) */
        /// <summary>
        /// The sk var ude f_ nu m_4
        /// </summary>
        SK_VAR_UDEF_NUM_4,              /* 'USER-DEFINED4' User-defined Numeric field 4
                                         * (general purpose) */
        /// <summary>
        /// The sk var ude f_ nu m_5
        /// </summary>
        SK_VAR_UDEF_NUM_5,              /* 'USER-DEFINED5' User-defined Numeric field 5
                                         * (general purpose) */
        /// <summary>
        /// The license file checksum.
        /// </summary>
        SK_VAR_LF_CHECKSUM,
        /// <summary>
        /// The EZ Trial soft binding.
        /// </summary>
        SK_VAR_EZTRIAL_SOFT_BINDING,
        /// <summary>
        /// The EZ Trial hard binding.
        /// </summary>
        SK_VAR_EZTRIAL_HARD_BINDING,
        /// <summary>
        /// The EZ Trial computer number threshold.
        /// </summary>
        SK_VAR_EZTRIAL_COMPNO_THRESHOLD,
        /// <summary>
        /// The EZ Trial convert copies setting.
        /// </summary>
        SK_VAR_EZTRIAL_CONVERT_COPIES,
        /// <summary>
        /// The EZ Trial update last time setting.
        /// </summary>
        SK_VAR_EZTRIAL_UPDATE_LAST_TIME,
        /// <summary>
        /// The EZ Trial computer number algorithms.
        /// </summary>
        SK_VAR_EZTRIAL_COMPNO_ALGORITHMS,
        /// <summary>
        /// The EZ Trial file version.
        /// </summary>
        SK_VAR_EZTRIAL_FILE_VERSION,
        /// <summary>
        /// The EZ Trigger flags.
        /// </summary>
        SK_VAR_EZTRIG_FLAGS,
        /// <summary>
        /// The EZ Trigger computer number algorithms.
        /// </summary>
        SK_VAR_EZTRIG_COMPNO_ALGORITHMS,
        /// <summary>
        /// The EZ Trigger seed.
        /// </summary>
        SK_VAR_EZTRIG_SEED,
        /// <summary>
        /// The EZ Trigger second registration key seed.
        /// </summary>
        SK_VAR_EZTRIG_REGKEY2SEED,
        /// <summary>
        /// The EZ Trial days to run.
        /// </summary>
        SK_VAR_EZTRIAL_DAYS_TO_RUN,
        /// <summary>
        /// The EZ Trial times to run.
        /// </summary>
        SK_VAR_EZTRIAL_TIMES_TO_RUN,
        /// <summary>
        /// The license identifier.
        /// </summary>
        SK_VAR_LICENSEID,
        /// <summary>
        /// The customer identifier.
        /// </summary>
        SK_VAR_CUSTOMERID
    }

    /// <summary>
    /// 
    /// </summary>
    public enum SKLFTYPES
    {
        /// <summary>
        /// The file
        /// </summary>
        FILE = 1,
        /// <summary>
        /// The registry
        /// </summary>
        REGISTRY
    }

    /// <summary>
    /// Class ProtectionPlusFile.
    /// </summary>
    public class ProtectionPlusFile : IDisposable
    {
        /// <summary>
        /// Success and LicenseRegistered share the value 1. The last three constants are license
        /// types returned by GetLicenseType, not error codes.
        /// </summary>
        internal const int Success = 1;
        internal const int LicenseRegistered = 1;
        internal const int LicenseActive = 2;
        internal const int LicenseExpired = 4;
        private const int ExpireModeField = 9;
        private const int BadInputResult = 70;

        /// <summary>
        /// A zero handle means no file is open; Open, Close and GetLicenseType all test for it.
        /// </summary>
        private long m_lFileHandle;
        private string m_fileName;

        /// <summary>
        /// Finalizes an instance of the <see cref="ProtectionPlusFile"/> class.
        /// </summary>
        ~ProtectionPlusFile()
        {
            // The finalizer closes the handle only when Dispose was never called, since Dispose
            // suppresses finalization.
            Close();
        }

        /// <summary>
        /// Gets the file handle.
        /// </summary>
        /// <returns>long.</returns>
        public long getHandle()
        {
            return m_lFileHandle;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is expired.
        /// </summary>
        /// <value><c>true</c> if this instance is expired; otherwise, <c>false</c>.</value>
        public bool IsExpired => KeyLibAPI.pp_expired(m_lFileHandle) != 0 || IsClockTurnedBack;

        /// <summary>
        /// Gets a value indicating whether this instance is registered.
        /// </summary>
        /// <value><c>true</c> if this instance is registered; otherwise, <c>false</c>.</value>
        public bool IsRegistered => ExpireMode == "N" && CPCheck(0) == 1;

        /// <summary>
        /// Gets the compno.
        /// </summary>
        /// <value>The compno.</value>
        public int CPCompNo => KeyLibAPI.pp_compno(130, "", "C");

        /// <summary>
        /// Gets the expire mode.
        /// </summary>
        /// <value>The expire mode.</value>
        private string ExpireMode
        {
            get
            {
                const int BufferSize = 8;
                var expMode = new StringBuilder(BufferSize);

                // A failed read yields an empty mode, which makes IsRegistered false.
                if (KeyLibAPI.pp_getvarchar(m_lFileHandle, ExpireModeField, expMode) != 1)
                {
                    return string.Empty;
                }

                return expMode.ToString();
            }
        }

        /// <summary>
        /// CPs the check.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>System.Int32.</returns>
        public int CPCheck(int action)
        {
            // Any result other than 1 is reported as -1, so callers see only 1 or -1.
            int result = KeyLibAPI.pp_copycheck(m_lFileHandle, action, CPCompNo);
            if (result != 1)
            {
                return -1;
            }

            return result;
        }

        /// <summary>
        /// Gets the number of days left before the license expires.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                // The return code is ignored; on failure the value is whatever the library leaves
                // in the out parameter.
                KeyLibAPI.pp_daysleft(m_lFileHandle, out var dDaysLeft);
                return dDaysLeft;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Gets a value indicating whether [clock tampered].
        /// </summary>
        /// <value><c>true</c> if [clock tampered]; otherwise, <c>false</c>.</value>
        private bool IsClockTurnedBack => KeyLibAPI.pp_valdate(m_lFileHandle) != 1;

        private int Open()
        {
            // Opening is idempotent: an already open handle counts as success and is not reopened.
            if (m_lFileHandle != 0)
            {
                return 1;
            }

            // The password must be set before this runs, because the open call uses it.
            return KeyLibAPI.pp_lfopen(m_fileName, 0, 1, Password, out m_lFileHandle);
        }

        private void Close()
        {
            if (m_lFileHandle != 0)
            {
                // The file's stored date is updated before the handle is closed.
                KeyLibAPI.pp_upddate(m_lFileHandle, 0);
                KeyLibAPI.pp_lfclose(m_lFileHandle);

                // Resetting the handle makes a second Close, for example from Dispose and then the
                // finalizer, do nothing.
                m_lFileHandle = 0;
            }
        }

        /// <summary>
        /// Gets the type of the license.
        /// </summary>
        /// <param name="plError">The pl error.</param>
        /// <returns>System.Int32.</returns>
        public int GetLicenseType(out int plError)
        {
            const int BufferSize = 8;
            var expMode = new StringBuilder(BufferSize);

            plError = Success;
            // An unopened file counts as expired while plError stays Success, so the caller logs
            // no error.
            if (m_lFileHandle == 0)
            {
                return LicenseExpired;
            }

            int iError = KeyLibAPI.pp_getvarchar(m_lFileHandle, ExpireModeField, expMode);
            // A failed read or an empty mode string counts as expired and passes the library error
            // back.
            if (iError != Success || expMode.Length < 1)
            {
                plError = iError;
                return LicenseExpired;
            }

            switch (expMode[0])
            {
                // 'D' is the date-limited mode.
                case 'D':
                    KeyLibAPI.pp_getdate(out var batch, out var month, out var year, out var xdate);
                    // When date validation fails, the current date is written into date field 1
                    // and the license is reported as expired.
                    if (KeyLibAPI.pp_valdate(m_lFileHandle) != 1)
                    {
                        KeyLibAPI.pp_setvardate(m_lFileHandle, 1, batch, month, year);
                        return LicenseExpired;
                    }

                    KeyLibAPI.pp_getvardate(m_lFileHandle, 1, out var nDay, out var nMonth, out var nYear);
                    var iExp = 0;
                    // If no end date is stored yet, the first run sets it to today plus the
                    // configured trial days. With 30 days, it ends 30 days from first use.
                    if (nMonth == 0 || nDay == 0 || nYear == 0)
                    {
                        KeyLibAPI.pp_getvarnum(m_lFileHandle, (int)SKGETVARNUM.SK_VAR_EZTRIAL_DAYS_TO_RUN, out iExp);
                        KeyLibAPI.pp_adddays(out batch, out month, out year, iExp);
                        KeyLibAPI.pp_setvardate(m_lFileHandle, 1, batch, month, year);
                    }

                    KeyLibAPI.pp_daysleft(m_lFileHandle, out iExp);
                    // Zero days left counts as expired, not as the last day.
                    if (iExp <= 0)
                    {
                        return LicenseExpired;
                    }

                    return LicenseActive;
                case 'N':
                    int dwnum = KeyLibAPI.pp_compno(130, string.Empty, "C");
                    // A copy-check result of 0 means the check failed, and the license counts as
                    // expired.
                    var cp = KeyLibAPI.pp_copycheckth(m_lFileHandle, 0, dwnum, 100);

                    if (cp == 0)
                    {
                        return LicenseExpired;
                    }

                    return LicenseRegistered;
            }

            // Any other mode is handed to the trial routine. It may replace the handle, and its
            // return value is passed through unmapped for SetupLicenseFlags to interpret.
            return KeyLibAPI.pp_eztrial1(this.m_fileName, this.Password, out plError, out m_lFileHandle);
        }

        /// <summary>
        /// Gets the variable num.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns>int.</returns>
        public int GetVarNum(SKGETVARNUM field)
        {
            if (KeyLibAPI.pp_getvarnum(m_lFileHandle, (int)field, out var value) == 1)
            {
                return value;
            }

            // -1 marks a failed read, so a field that really stores -1 cannot be told apart from a
            // failure.
            return -1;
        }

        /// <summary>
        /// Gets the last error number.
        /// </summary>
        /// <value>The last error number.</value>
        public int LastErrorNumber { get; private set; }

        /// <summary>
        /// Gets the last error string.
        /// </summary>
        /// <value>The last error string.</value>
        public string LastErrorString
        {
            get
            {
                const int BufferSize = 1024;
                var szErrorString = new StringBuilder(BufferSize);
                KeyLibAPI.pp_errorstr(LastErrorNumber, szErrorString);
                return szErrorString.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the license file name and opens the file.
        /// </summary>
        public string LFName
        {
            get
            {
                return m_fileName;
            }

            set
            {
                m_fileName = value;
                // Setting the name opens the file at once. A failure is only recorded in
                // LastErrorNumber; nothing is thrown.
                CheckError(Open());
            }
        }

        /// <summary>
        /// Adds an alias for the license file.
        /// </summary>
        public void LFAlias(string fileName, int flags, SKLFTYPES lfType, string password)
        {
            // The file must already be open, because the alias is attached through the handle.
            CheckError(KeyLibAPI.pp_lfalias(m_lFileHandle, fileName, flags, (int)lfType, password, out _));
        }

        /// <summary>
        /// Encrypts a number with the given seed.
        /// </summary>
        public int NEncrypt(int number, int seed)
        {
            // Only 0..16383 is encrypted; anything outside that range yields 0.
            if (number >= 0 && number <= 16383)
            {
                // Encrypt number
                return KeyLibAPI.pp_nencrypt(number, seed);
            }

            return 0;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use ez trigger].
        /// </summary>
        /// <value><c>true</c> if [use ez trigger]; otherwise, <c>false</c>.</value>
        public bool UseEZTrigger { get; set; }

        /// <summary>
        /// Gets or sets the tc seed.
        /// </summary>
        /// <value>The tc seed.</value>
        public int TCSeed { get; set; } = 400;

        /// <summary>
        /// Gets or sets the tc reg key2 seed.
        /// </summary>
        /// <value>The tc reg key2 seed.</value>
        public int TCRegKey2Seed { get; set; } = 123;

        /// <summary>
        /// Validates the trigger code and returns the resulting code.
        /// </summary>
        public int TCode(int regkey1, int regkey2, int session, int compno, ref int tcdata)
        {
            int tccode = 0;
            // A computer number of 0 means the current machine.
            compno = compno != 0 ? compno : CPCompNo;
            if (UseEZTrigger)
            {
                // A bad-input result sets tcdata to -1; tccode keeps whatever the library wrote.
                if (KeyLibAPI.pp_eztrig1ex(m_lFileHandle, regkey1, regkey2, 0, session, compno, TCSeed, TCRegKey2Seed, out tccode, out tcdata) == BadInputResult)
                {
                    tcdata = -1;
                }
            }
            else
            {
                // Without the EZ Trigger option, the trigger code and the second key are computed
                // separately.
                tccode = KeyLibAPI.pp_tcode(regkey1, session, compno, TCSeed);
                tcdata = KeyLibAPI.pp_ndecrypt(regkey2, TCRegKey2Seed);
            }

            return tccode;
        }

        /// <summary>
        /// Gets the TC session code.
        /// </summary>
        /// <value>The TC session code.</value>
        public int TCSessionCode => KeyLibAPI.pp_cenum();

        /// <summary>
        /// Sets a numeric variable in the license file.
        /// </summary>
        public int SetVarNum(SKGETVARNUM sveField, int value)
        {
            return KeyLibAPI.pp_setvarnum(m_lFileHandle, (int)sveField, value);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Close();
            // Finalization is suppressed after an explicit close, so the handle is not closed
            // twice.
            GC.SuppressFinalize(this);
        }

        private void CheckError(int errorCode)
        {
            // Errors are only recorded here, never thrown; callers must check LastErrorNumber.
            LastErrorNumber = errorCode;
        }
    }
}
