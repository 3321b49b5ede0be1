/*
 * Exposes one static C# method per entry point of a native library and picks, at run time, between
 * a 32-bit and a 64-bit build of that library. Each public method reads Environment.Is64BitProcess
 * on every call. It then forwards its arguments unchanged to the matching private extern and
 * returns the native result as is, adding no checks, conversions or exceptions of its own. The
 * IntPtr that Open returns is the hdb value the handle-taking methods expect. Create, Check,
 * Rebuild, Convert, IsCIndexPC, Deflate and Inflate need only file paths or byte buffers. The
 * class has no fields, so nothing carries over from one call to the next on the managed side.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ixrinia.CIndex
{
    /// <summary>
    /// Every member is static, so callers use the class by name. The wrappers differ only in which
    /// extern pair they forward to.
    /// </summary>
    public class CIndexStubs
    {
        /// <summary>
        /// These are plain file names with no directory, so the loader resolves them through its
        /// normal search order, which includes the application directory. Both files can ship side
        /// by side because a process only loads the one whose externs it actually calls.
        /// </summary>
        private const string CIndexLibraryPath64 = "ixrinia.CIndex64.dll";
        /// <summary>
        /// Both extern sets name identical EntryPoint values, so this build must export the same
        /// NLCDB_ functions as the 64-bit one.
        /// </summary>
        private const string CIndexLibraryPath32 = "ixrinia.CIndex32.dll";

        /// <summary>
        /// This is the return type of NLCDB_FindNearest, marshalled as its underlying int. The
        /// members take the values 0 to 3 in declaration order, so the native integer results map
        /// to names by position.
        /// </summary>
        public enum FindNearestResult
        {
            /// <summary>
            /// Reordering or inserting members would shift these values and make every FindNearest
            /// result decode to the wrong name. For example, a native 2 reads as FIND_NOTFOUND only
            /// while that member stays third.
            /// </summary>
            FIND_KEYMATCH,
            FIND_GREATER,
            FIND_NOTFOUND,
            FIND_FAILED
        }

        /// <summary>
        /// This is the first of two parallel extern sets. Only declarations that pass or receive
        /// text set CharSet.Unicode, so their strings and StringBuilders travel as UTF-16. Without
        /// it, DllImport's default would marshal them as ANSI.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Create", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Create32(String pszFile);
        /// <summary>
        /// Both bool parameters use the default bool marshalling, a four-byte value where nonzero
        /// means true. The returned IntPtr is passed back as hdb to the other externs.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Open", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Open32(String pszFile, bool bLockFile, bool bReadOnly = false);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Close", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Close32(IntPtr hdb);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Flush", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Flush32(IntPtr hdb);
        /// <summary>
        /// The byte array is pinned for the call, so the native side reads pRecord in place.
        /// iLength is passed separately and is not compared with pRecord.Length here. pbTooBig is
        /// filled in by the native call, also as a four-byte value.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Insert", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Insert32(IntPtr hdb, Int32 iIndex, String pszKey, Byte[] pRecord, Int32 iLength, out bool pbTooBig);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Update", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Update32(IntPtr hdb, Int32 iIndex, Byte[] pRecord, Int32 iLength);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Find", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Find32(IntPtr hdb, Int32 iIndex, String pszKey);
        /// <summary>
        /// This extern is declared to return the enum rather than Int32, so the raw integer is
        /// reinterpreted as FindNearestResult with no range check. A value outside 0 to 3 would
        /// come through as an unnamed enum value.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_FindNearest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern FindNearestResult FindNearest32(IntPtr hdb, Int32 iIndex, String pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_FindFirst", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindFirst32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_FindLast", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindLast32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_FindNext", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindNext32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_FindPrevious", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindPrevious32(IntPtr hdb, Int32 iIndex);
        /// <summary>
        /// The array is pinned rather than copied, so bytes the native code writes into pRecord are
        /// visible in the caller's array after the call. iLength is the only size the native side
        /// receives.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Read", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Read32(IntPtr hdb, Int32 iIndex, Byte[] pRecord, Int32 iLength);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Delete", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Delete32(IntPtr hdb, Int32 iIndex, String pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Lock", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Lock32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Unlock", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Unlock32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_IsLocked", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsLocked32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_IsLockedByUs", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsLockedByUs32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_SemLock", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SemLock32(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_SemUnlock", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SemUnlock32(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_IsSemLocked", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsSemLocked32(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_IsSemLockedByUs", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsSemLockedByUs32(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_RawLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 RawLength32(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Length", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Length32(IntPtr hdb, Int32 iIndex);
        /// <summary>
        /// A StringBuilder argument is marshalled as a writable UTF-16 buffer sized from its
        /// Capacity, so the caller must allocate enough room for the key before calling. The text
        /// written back becomes the builder's contents.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_CurKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CurKey32(IntPtr hdb, Int32 iIndex, StringBuilder pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_CreateKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CreateKey32(IntPtr hdb, Int32 iIndex, String pszInsertAfter, StringBuilder pszKey);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_ChangeKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 ChangeKey32(IntPtr hdb, Int32 iIndex, String pszOldKey, String pszNewKey);
        /// <summary>
        /// Here the size is also passed explicitly as iSize. The builder's Capacity should be at
        /// least that large so that the stated size and the real buffer agree.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_LastError", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LastError32(IntPtr hdb, StringBuilder szBuffer, Int32 iSize);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_UniqueNum", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 UniqueNum32(IntPtr hdb);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Check", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Check32(String pszOldFile, String pszErrFile);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Rebuild", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Rebuild32(String pszOldFile, String pszNewFile);
        /// <summary>
        /// This takes no handle. Both arrays are pinned, pDestLen comes back through the out
        /// parameter, and lSrcLen is the only length given for pSrc.
        /// </summary>
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Deflate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Deflate32(byte[] pDest, out uint pDestLen, byte[] pSrc, uint lSrcLen, Int32 iLevel);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Inflate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Inflate32(byte[] pDest, out uint pDestLen, byte[] pSrc, uint lSrcLen, Int32 iLevel);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_IsReadOnly", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsReadOnly32(IntPtr hdb);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_IsCIndexPC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsCIndexPC32(String pszFile);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_Convert", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Convert32(String pszOldFile, String pszNewFile);
        [DllImport(CIndexLibraryPath32, EntryPoint = "NLCDB_WasOpenedForWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 WasOpenedForWrite32(IntPtr hdb);

        /// <summary>
        /// This second extern set is identical to the first except for the library name. A
        /// signature change in one set has to be repeated in the other, or 32-bit and 64-bit
        /// processes will marshal the same call differently.
        /// </summary>
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Create", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Create64(String pszFile);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Open", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Open64(String pszFile, bool bLockFile, bool bReadOnly = false);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Close", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Close64(IntPtr hdb);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Flush", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Flush64(IntPtr hdb);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Insert", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Insert64(IntPtr hdb, Int32 iIndex, String pszKey, Byte[] pRecord, Int32 iLength, out bool pbTooBig);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Update", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Update64(IntPtr hdb, Int32 iIndex, Byte[] pRecord, Int32 iLength);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Find", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Find64(IntPtr hdb, Int32 iIndex, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_FindNearest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern FindNearestResult FindNearest64(IntPtr hdb, Int32 iIndex, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_FindFirst", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindFirst64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_FindLast", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindLast64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_FindNext", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindNext64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_FindPrevious", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 FindPrevious64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Read", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Read64(IntPtr hdb, Int32 iIndex, Byte[] pRecord, Int32 iLength);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Delete", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Delete64(IntPtr hdb, Int32 iIndex, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Lock", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Lock64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Unlock", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Unlock64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_IsLocked", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsLocked64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_IsLockedByUs", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsLockedByUs64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_SemLock", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SemLock64(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_SemUnlock", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SemUnlock64(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_IsSemLocked", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsSemLocked64(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_IsSemLockedByUs", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsSemLockedByUs64(IntPtr hdb, String pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_RawLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 RawLength64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Length", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Length64(IntPtr hdb, Int32 iIndex);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_CurKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CurKey64(IntPtr hdb, Int32 iIndex, StringBuilder pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_CreateKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 CreateKey64(IntPtr hdb, Int32 iIndex, String pszInsertAfter, StringBuilder pszKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_ChangeKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 ChangeKey64(IntPtr hdb, Int32 iIndex, String pszOldKey, String pszNewKey);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_LastError", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LastError64(IntPtr hdb, StringBuilder szBuffer, Int32 iSize);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_UniqueNum", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 UniqueNum64(IntPtr hdb);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Check", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Check64(String pszOldFile, String pszErrFile);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Rebuild", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Rebuild64(String pszOldFile, String pszNewFile);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Deflate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Deflate64(byte[] pDest, out uint pDestLen, byte[] pSrc, uint lSrcLen, Int32 iLevel);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Inflate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Inflate64(byte[] pDest, out uint pDestLen, byte[] pSrc, uint lSrcLen, Int32 iLevel);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_IsReadOnly", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsReadOnly64(IntPtr hdb);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_IsCIndexPC", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 IsCIndexPC64(String pszFile);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_Convert", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Convert64(String pszOldFile, String pszNewFile);
        [DllImport(CIndexLibraryPath64, EntryPoint = "NLCDB_WasOpenedForWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 WasOpenedForWrite64(IntPtr hdb);

        /// <summary>
        /// Every wrapper below follows this pattern: Is64BitProcess is read on each call and picks
        /// the extern with the 32 or 64 suffix. The runtime binds each extern on its first call, so
        /// a 64-bit process never touches ixrinia.CIndex32.dll, and the reverse holds too. For
        /// example, Create called from a 64-bit process ends in NLCDB_Create of
        /// ixrinia.CIndex64.dll.
        /// </summary>
        public static Int32 Create(String pszFile)
        {
            if (!Environment.Is64BitProcess)
                return Create32(pszFile);
            else
                return Create64(pszFile);
        }

        /// <summary>
        /// bReadOnly is forwarded explicitly, so the default on the extern is never used. The
        /// returned handle is the value the hdb parameters of the other wrappers take.
        /// </summary>
        public static IntPtr Open(String pszFile, bool bLockFile, bool bReadOnly = false)
        {
            if (!Environment.Is64BitProcess)
                return Open32(pszFile, bLockFile, bReadOnly);
            else
                return Open64(pszFile, bLockFile, bReadOnly);
        }

        /// <summary>
        /// The native return code is handed back unchanged. The IntPtr is passed by value, so the
        /// caller's copy of the handle is not cleared by this call.
        /// </summary>
        public static Int32 Close(IntPtr hdb)
        {
            if (!Environment.Is64BitProcess)
                return Close32(hdb);
            else
                return Close64(hdb);
        }

        public static Int32 Flush(IntPtr hdb)
        {
            if (!Environment.Is64BitProcess)
                return Flush32(hdb);
            else
                return Flush64(hdb);
        }

        /// <summary>
        /// pbTooBig is assigned by the native call and flows straight through to the caller's out
        /// variable. The key is marshalled as UTF-16.
        /// </summary>
        public static Int32 Insert(IntPtr hdb, Int32 iIndex, String pszKey, Byte[] pRecord, Int32 iLength, out bool pbTooBig)
        {
            if (!Environment.Is64BitProcess)
                return Insert32(hdb, iIndex, pszKey, pRecord, iLength, out pbTooBig);
            else
                return Insert64(hdb, iIndex, pszKey, pRecord, iLength, out pbTooBig);
        }

        /// <summary>
        /// Unlike Insert, this takes no key, so the record it changes is chosen inside the native
        /// library from hdb and iIndex alone.
        /// </summary>
        public static Int32 Update(IntPtr hdb, Int32 iIndex, Byte[] pRecord, Int32 iLength)
        {
            if (!Environment.Is64BitProcess)
                return Update32(hdb, iIndex, pRecord, iLength);
            else
                return Update64(hdb, iIndex, pRecord, iLength);
        }

        /// <summary>
        /// This returns the raw Int32; whether it means success or failure is defined by the native
        /// library and not checked here.
        /// </summary>
        public static Int32 Find(IntPtr hdb, Int32 iIndex, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return Find32(hdb, iIndex, pszKey);
            else
                return Find64(hdb, iIndex, pszKey);
        }

        /// <summary>
        /// Callers can switch on FindNearestResult; the value arrives exactly as the native side
        /// returned it, decoded by member position.
        /// </summary>
        public static FindNearestResult FindNearest(IntPtr hdb, Int32 iIndex, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return FindNearest32(hdb, iIndex, pszKey);
            else
                return FindNearest64(hdb, iIndex, pszKey);
        }

        /// <summary>
        /// FindFirst, FindLast, FindNext and FindPrevious pass no key or position from managed
        /// code, so the managed side keeps nothing between the steps of a walk.
        /// </summary>
        public static Int32 FindFirst(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return FindFirst32(hdb, iIndex);
            else
                return FindFirst64(hdb, iIndex);
        }

        public static Int32 FindLast(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return FindLast32(hdb, iIndex);
            else
                return FindLast64(hdb, iIndex);
        }

        public static Int32 FindNext(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return FindNext32(hdb, iIndex);
            else
                return FindNext64(hdb, iIndex);
        }

        public static Int32 FindPrevious(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return FindPrevious32(hdb, iIndex);
            else
                return FindPrevious64(hdb, iIndex);
        }

        /// <summary>
        /// pRecord is pinned and written in place. It must be at least iLength bytes long, because
        /// only iLength reaches the native code, not the array's size.
        /// </summary>
        public static Int32 Read(IntPtr hdb, Int32 iIndex, Byte[] pRecord, Int32 iLength)
        {
            if (!Environment.Is64BitProcess)
                return Read32(hdb, iIndex, pRecord, iLength);
            else
                return Read64(hdb, iIndex, pRecord, iLength);
        }

        /// <summary>
        /// The key travels as UTF-16 together with the index number; the status is returned
        /// unchanged.
        /// </summary>
        public static Int32 Delete(IntPtr hdb, Int32 iIndex, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return Delete32(hdb, iIndex, pszKey);
            else
                return Delete64(hdb, iIndex, pszKey);
        }

        /// <summary>
        /// Lock and Unlock take the same hdb and iIndex pair. Nothing here tracks which locks were
        /// taken, so pairing each Lock with an Unlock is left to the caller.
        /// </summary>
        public static Int32 Lock(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return Lock32(hdb, iIndex);
            else
                return Lock64(hdb, iIndex);
        }

        public static Int32 Unlock(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return Unlock32(hdb, iIndex);
            else
                return Unlock64(hdb, iIndex);
        }

        /// <summary>
        /// IsLocked and IsLockedByUs return the native Int32 directly rather than a bool, so
        /// callers compare against the native library's own values.
        /// </summary>
        public static Int32 IsLocked(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return IsLocked32(hdb, iIndex);
            else
                return IsLocked64(hdb, iIndex);
        }

        public static Int32 IsLockedByUs(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return IsLockedByUs32(hdb, iIndex);
            else
                return IsLockedByUs64(hdb, iIndex);
        }

        /// <summary>
        /// SemLock and its companions take a string key instead of an index number, marshalled as
        /// UTF-16. As with Lock, pairing SemLock with SemUnlock is the caller's job.
        /// </summary>
        public static Int32 SemLock(IntPtr hdb, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return SemLock32(hdb, pszKey);
            else
                return SemLock64(hdb, pszKey);
        }

        public static Int32 SemUnlock(IntPtr hdb, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return SemUnlock32(hdb, pszKey);
            else
                return SemUnlock64(hdb, pszKey);
        }

        public static Int32 IsSemLocked(IntPtr hdb, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return IsSemLocked32(hdb, pszKey);
            else
                return IsSemLocked64(hdb, pszKey);
        }

        public static Int32 IsSemLockedByUs(IntPtr hdb, String pszKey)
        {
            if (!Environment.Is64BitProcess)
                return IsSemLockedByUs32(hdb, pszKey);
            else
                return IsSemLockedByUs64(hdb, pszKey);
        }

        /// <summary>
        /// RawLength and Length both pass back the native Int32 for the given index without any
        /// conversion.
        /// </summary>
        public static Int32 RawLength(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return RawLength32(hdb, iIndex);
            else
                return RawLength64(hdb, iIndex);
        }

        public static Int32 Length(IntPtr hdb, Int32 iIndex)
        {
            if (!Environment.Is64BitProcess)
                return Length32(hdb, iIndex);
            else
                return Length64(hdb, iIndex);
        }

        /// <summary>
        /// pszKey must be a StringBuilder with enough Capacity before the call; afterwards its
        /// contents are whatever the native code wrote.
        /// </summary>
        public static Int32 CurKey(IntPtr hdb, Int32 iIndex, StringBuilder pszKey)
        {
            if (!Environment.Is64BitProcess)
                return CurKey32(hdb, iIndex, pszKey);
            else
                return CurKey64(hdb, iIndex, pszKey);
        }

        /// <summary>
        /// pszInsertAfter goes in as a UTF-16 string while pszKey comes back through the
        /// StringBuilder buffer, so the two keys travel in opposite directions in one call.
        /// </summary>
        public static Int32 CreateKey(IntPtr hdb, Int32 iIndex, String pszInsertAfter, StringBuilder pszKey)
        {
            if (!Environment.Is64BitProcess)
                return CreateKey32(hdb, iIndex, pszInsertAfter, pszKey);
            else
                return CreateKey64(hdb, iIndex, pszInsertAfter, pszKey);
        }

        /// <summary>
        /// Both keys are input strings, and nothing is written back to the caller.
        /// </summary>
        public static Int32 ChangeKey(IntPtr hdb, Int32 iIndex, String pszOldKey, String pszNewKey)
        {
            if (!Environment.Is64BitProcess)
                return ChangeKey32(hdb, iIndex, pszOldKey, pszNewKey);
            else
                return ChangeKey64(hdb, iIndex, pszOldKey, pszNewKey);
        }

        /// <summary>
        /// Pass a StringBuilder whose Capacity is at least iSize, for example new
        /// StringBuilder(256) together with an iSize of 256.
        /// </summary>
        public static Int32 LastError(IntPtr hdb, StringBuilder szBuffer, Int32 iSize)
        {
            if (!Environment.Is64BitProcess)
                return LastError32(hdb, szBuffer, iSize);
            else
                return LastError64(hdb, szBuffer, iSize);
        }

        /// <summary>
        /// This takes only the handle and returns the native Int32 unchanged.
        /// </summary>
        public static Int32 UniqueNum(IntPtr hdb)
        {
            if (!Environment.Is64BitProcess)
                return UniqueNum32(hdb);
            else
                return UniqueNum64(hdb);
        }

        /// <summary>
        /// Check, Rebuild and Convert take two paths and no handle, so they can be called without
        /// first calling Open.
        /// </summary>
        public static Int32 Check(String pszOldFile, String pszErrFile)
        {
            if (!Environment.Is64BitProcess)
                return Check32(pszOldFile, pszErrFile);
            else
                return Check64(pszOldFile, pszErrFile);
        }

        public static Int32 Rebuild(String pszOldFile, String pszNewFile)
        {
            if (!Environment.Is64BitProcess)
                return Rebuild32(pszOldFile, pszNewFile);
            else
                return Rebuild64(pszOldFile, pszNewFile);
        }

        /// <summary>
        /// pDest must already be allocated by the caller. pDestLen is reported back through out,
        /// and iLevel is passed to the native code unchanged.
        /// </summary>
        public static Int32 Deflate(byte[] pDest, out uint pDestLen, byte[] pSrc, uint lSrcLen, Int32 iLevel)
        {
            if (!Environment.Is64BitProcess)
                return Deflate32(pDest, out pDestLen, pSrc, lSrcLen, iLevel);
            else
                return Deflate64(pDest, out pDestLen, pSrc, lSrcLen, iLevel);
        }

        /// <summary>
        /// This has the same parameter shape as Deflate, including iLevel, and the same rule that
        /// the caller allocates pDest.
        /// </summary>
        public static Int32 Inflate(byte[] pDest, out uint pDestLen, byte[] pSrc, uint lSrcLen, Int32 iLevel)
        {
            if (!Environment.Is64BitProcess)
                return Inflate32(pDest, out pDestLen, pSrc, lSrcLen, iLevel);
            else
                return Inflate64(pDest, out pDestLen, pSrc, lSrcLen, iLevel);
        }

        /// <summary>
        /// IsReadOnly and WasOpenedForWrite both take the handle from Open and return native Int32
        /// values, not bool.
        /// </summary>
        public static Int32 IsReadOnly(IntPtr hdb)
        {
            if (!Environment.Is64BitProcess)
                return IsReadOnly32(hdb);
            else
                return IsReadOnly64(hdb);
        }

        /// <summary>
        /// This takes a path rather than a handle, so a file can be tested before any Open call.
        /// </summary>
        public static Int32 IsCIndexPC(String pszFile)
        {
            if (!Environment.Is64BitProcess)
                return IsCIndexPC32(pszFile);
            else
                return IsCIndexPC64(pszFile);
        }

        public static Int32 Convert(String pszOldFile, String pszNewFile)
        {
            if (!Environment.Is64BitProcess)
                return Convert32(pszOldFile, pszNewFile);
            else
                return Convert64(pszOldFile, pszNewFile);
        }

        /// <summary>
        /// Like every other wrapper, this picks the extern on each call and returns its result
        /// untouched.
        /// </summary>
        public static Int32 WasOpenedForWrite(IntPtr hdb)
        {
            if (!Environment.Is64BitProcess)
                return WasOpenedForWrite32(hdb);
            else
                return WasOpenedForWrite64(hdb);
        }
    }
}
