/*
 * Declares the entry points of the native key library that the Protection PLUS local licence
 * calls. Every method is static extern with no body. The runtime loads the library named by KeyLib
 * at the first call of any of them and binds each one by its method name, since no EntryPoint is
 * given. pp_lfopen hands back a handle in its out parameter, and the other calls that take a long
 * handle receive it.
 */
namespace ixrinia.License.ProtectionPlus
{
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// P/Invoke declarations of the native Protection PLUS licence-key library (a Windows DLL that
    /// is installed with the product). Where the library is missing, the first call throws
    /// DllNotFoundException; LicenseFactory.CreateLocalLicense turns that into a NullLocalLicense.
    /// </summary>
    internal static class KeyLibAPI
    {
        /// <summary>
        /// This is only a file name, so Windows resolves it through its usual DLL search order, and
        /// the library must sit where that search finds it.
        /// </summary>
        private const string KeyLib = "keylib32.dll";

        /// <summary>
        /// CharSet.Ansi marshals filename and password as ANSI strings, so characters outside the
        /// system code page are not passed through unchanged.
        /// </summary>
        [DllImport(KeyLib, CharSet = CharSet.Ansi)]
        public static extern int pp_lfopen(string filename, int lfflags, int lftype, string password, out long handle);

        [DllImport(KeyLib)]
        public static extern int pp_lfclose(long handle);

        [DllImport(KeyLib, CharSet = CharSet.Ansi)]
        public static extern int pp_lfalias(long handle, string filename, int lfflags, int lftype, string password, out int result);

        [DllImport(KeyLib)]
        public static extern int pp_expired(long handle);

        [DllImport(KeyLib)]
        public static extern int pp_valdate(long handle);

        [DllImport(KeyLib)]
        public static extern int pp_upddate(long handle, int flags);

        [DllImport(KeyLib)]
        public static extern int pp_daysleft(long handle, out int daysleft);

        [DllImport(KeyLib, CharSet = CharSet.Ansi)]
        public static extern int pp_compno(int flags, string filename, string drive);

        [DllImport(KeyLib)]
        public static extern int pp_copycheck(long handle, int action, int compno);

        [DllImport(KeyLib)]
        public static extern int pp_copycheckth(long handle, int action, int compno, int threshold);

        [DllImport(KeyLib)]
        public static extern int pp_getvarnum(long handle, int varNo, out int value);

        [DllImport(KeyLib)]
        public static extern int pp_setvarnum(long handle, int varNo, int value);

        /// <summary>
        /// The marshaller gives the native code a buffer the size of the StringBuilder's capacity
        /// and copies the text back, so the caller must give the builder enough capacity before the
        /// call.
        /// </summary>
        [DllImport(KeyLib, CharSet = CharSet.Ansi)]
        public static extern int pp_getvarchar(long handle, int varNo, StringBuilder buffer);

        [DllImport(KeyLib)]
        public static extern int pp_getvardate(long handle, int varNo, out int month, out int day, out int year);

        [DllImport(KeyLib)]
        public static extern int pp_setvardate(long handle, int varNo, int month, int day, int year);

        /// <summary>
        /// Returns nothing; the four values arrive only through the out parameters.
        /// </summary>
        [DllImport(KeyLib)]
        public static extern void pp_getdate(out int month, out int day, out int year, out int dayOfWeek);

        [DllImport(KeyLib)]
        public static extern int pp_adddays(out int month, out int day, out int year, int days);

        [DllImport(KeyLib, CharSet = CharSet.Ansi)]
        public static extern int pp_eztrial1(string filename, string password, out int errorCode, out long handle);

        [DllImport(KeyLib)]
        public static extern int pp_eztrig1ex(long handle, int regkey1, int regkey2, int flags, int session, int compno, int seed, int regkey2seed, out int tcode, out int tcdata);

        [DllImport(KeyLib)]
        public static extern int pp_tcode(int number, int cenum, int compno, int seed);

        [DllImport(KeyLib)]
        public static extern int pp_cenum();

        [DllImport(KeyLib)]
        public static extern int pp_nencrypt(int number, int seed);

        [DllImport(KeyLib)]
        public static extern int pp_ndecrypt(int number, int seed);

        /// <summary>
        /// Fills buffer for the given error number, so the builder needs enough capacity here too,
        /// as with pp_getvarchar.
        /// </summary>
        [DllImport(KeyLib, CharSet = CharSet.Ansi)]
        public static extern void pp_errorstr(int errorNumber, StringBuilder buffer);
    }
}
