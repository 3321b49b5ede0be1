/*
 * Keeps a process-wide, reference-counted cache of GDI font handles. createFont and
 * createFontIndirect scan s_Cache for an entry whose LOGFONT fields and face name match the
 * request. A hit raises that entry's iUsage and returns the same handle; a miss creates a font and
 * appends a new entry with a count of 1. deleteObject and deleteFont lower the count through
 * delResource and call DeleteObject only when the entry is dropped or the handle was never cached.
 * GetFontInfo keeps one FontInfo per handle in a separate dictionary. Every path takes
 * s_CriticalSection, and nested helpers take it again while the caller already holds it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;
using static ixrinia.Utilities.Win32Pinvoke;

namespace ixrinia.Common
{
    public partial class ResourceCache
    {
        /// <summary>
        /// Ordered list of live cache entries; lookups are linear scans, and the first match wins.
        /// </summary>
        static List<CachedItem> s_Cache;

        static ResourceCache()
        {
            // Built in the static constructor, so it exists before any static method runs.
            s_Cache = new List<CachedItem>();
        }

        private class CachedItem : IEquatable<CachedItem>
        {
            /// <summary>
            /// Entry kind; the shown code adds only GdiFont entries.
            /// </summary>
            public ResourceType nType;
            /// <summary>
            /// Reference count: 1 when added, +1 per matching create, -1 per delete until the entry
            /// is removed.
            /// </summary>
            public int iUsage;
            public unsafe void* hHandle;
            /// <summary>
            /// Set when the handle is passed to selectObject, cleared when SelectObject hands it
            /// back as the previous object.
            /// </summary>
            public bool bSelected;
            /// <summary>
            /// Name of the creating call, "CreateFont" or "CreateFontIndirect".
            /// </summary>
            public string strName;
            /// <summary>
            /// The description recorded at creation; create calls compare their arguments against
            /// it.
            /// </summary>
            public LOGFONT logFont;

            [return: MarshalAs(UnmanagedType.U1)]
            public override bool Equals(object item)
            {
                // Only CachedItem instances can be compared; any other type throws instead of
                // returning false.
                if (item.GetType() != typeof(CachedItem))
                    throw new InvalidOperationException();

                GC.KeepAlive(this);
                return Equals(item as CachedItem);
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public unsafe virtual bool Equals(CachedItem item)
            {
                // Identity is type plus handle; the LOGFONT, count and name are ignored, so a
                // fresh probe with the same handle finds the stored key.
                return ((nType == item.nType) && (hHandle == item.hHandle));
            }

            public override unsafe int GetHashCode()
            {
                IntPtr value = new IntPtr(hHandle);
                // Combines the same two fields Equals uses, so equal items always hash alike in
                // s_FontInfoDictionary.
                int hash = nType.GetHashCode() * 17
                    + value.GetHashCode();

                GC.KeepAlive(this);

                return hash;
            }
        };

        private enum ResourceType : int
        {
            /// <summary>
            /// Used only as a wildcard in findResource, matching entries of any type.
            /// </summary>
            AnyResource = 0,
            GdiFont = 3,
        }

        /// <summary>
        /// Cached FontInfo per font handle, guarded by s_CriticalSection; deleteFont removes an
        /// entry when its handle's cache entry is dropped.
        /// </summary>
        static private Dictionary<CachedItem, FontInfo> s_FontInfoDictionary =
            new Dictionary<CachedItem, FontInfo>();

        [DllImport("user32.dll")]
        private static extern unsafe void* GetDC(void* hWnd);

        [DllImport("user32.dll")]
        private static extern unsafe int ReleaseDC(void* hWnd, void* hDC);

        [DllImport("gdi32.dll")]
        private static extern unsafe void* SelectObject(void* hdc, void* hgdiobj);

        [DllImport("gdi32.dll")]
        private static extern unsafe int DeleteObject(void* hObject);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern unsafe void* CreateFontW(int nHeight, int nWidth, int nEscapement, int nOrientation, int fnWeight, uint fdwItalic, uint fdwUnderline, uint fdwStrikeOut, uint fdwCharSet, uint fdwOutPrecision, uint fdwClipPrecision, uint fdwQuality, uint fdwPitchAndFamily, char* lpszFace);

        [DllImport("gdi32.dll")]
        private static extern unsafe void* CreateFontIndirectW(void* lplf);

        /// <summary>
        /// The first call for a handle creates a FontInfo and stores it; later calls with the same
        /// handle return that same instance. Example: two FontHandle objects over handle H get one
        /// shared FontInfo until deleteFont removes H.
        /// </summary>
        public static unsafe FontInfo GetFontInfo(IntPtr fontHandle)
        {
            CachedItem resource;

            using (new ObjectLock(s_CriticalSection))
            {
                void* pFont = fontHandle.ToPointer();

                // A temporary probe key; it equals a stored key whenever the handle matches,
                // because equality ignores the other fields.
                resource = new CachedItem();
                resource.hHandle = pFont;
                resource.nType = ResourceType.GdiFont;

                if (!s_FontInfoDictionary.ContainsKey(resource))
                {
                    /*
                        * The font is not yet in the cache
                        * add it.
                        */
                    LOGFONT lf;
                    IntPtr hGdiObj = new IntPtr(pFont);

                    lf = resource.logFont;
                    GetObject(hGdiObj, Marshal.SizeOf(typeof(LOGFONT)), lf);

                    FontInfo info = new FontInfo(fontHandle);
                    s_FontInfoDictionary[resource] = info;
                    return info;
                }

                return s_FontInfoDictionary[resource];
            }
        }

        public static unsafe void* CreateFontFallback(
            LOGFONT plf)
        {
            return CreateFontFallback(plf, 0);
        }

        public static void Dump()
        {
            using (new ObjectLock(s_CriticalSection))
            {
                for (int i = 0; i < s_Cache.Count; i++)
                {
                    CachedItem item = s_Cache[i];
                }
            }
        }

        /// <summary>
        /// Removes the cache entries only; their handles are not passed to DeleteObject, and
        /// s_FontInfoDictionary is left unchanged.
        /// </summary>
        public static void ClearAllResources()
        {
            using (new ObjectLock(s_CriticalSection))
            {
                if (null != s_Cache)
                    s_Cache.Clear();
            }
        }

        /// <summary>
        /// Wraps GetDC and ReleaseDC so the calls run under the cache lock; nothing is recorded in
        /// the cache.
        /// </summary>
        public static unsafe void* getDC(void* hwnd, sbyte* szFile, int iLine)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                return GetDC(hwnd);
            }
        }

        public static unsafe int releaseDC(void* hwnd, void* hdc, sbyte* szFile, int iLine)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                return ReleaseDC(hwnd, hdc);
            }
        }

        public static unsafe void* selectObject(void* hdc, void* hObj, sbyte* szFile, int iLine)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                CachedItem item;

                // The object being selected is marked as selected, if cached, with the wildcard
                // type.
                CachedItem resourceOld = findResource(ResourceType.AnyResource, hObj);

                if (null != resourceOld)
                    resourceOld.bSelected = true;

                void* hRetVal = SelectObject(hdc, hObj);

                // SelectObject returns the object previously in the DC, and that cached entry is
                // marked unselected. Example: selecting font A into a DC that held font B sets
                // A.bSelected to true and B.bSelected to false.
                item = findResource(ResourceType.AnyResource, hRetVal);
                if (null == item)
                    return hRetVal;

                item.bSelected = false;

                return hRetVal;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool deleteObject(void* hObj, sbyte* szFile, int iLine)
        {
            // When the cache is empty, the handle cannot be a cached one, so it is deleted at once.
            if (size() <= 0)
                return (0 != DeleteObject(hObj));

            using (new ObjectLock(s_CriticalSection))
            {
                // A cached font goes through deleteFont so its reference count applies; uncached
                // handles and other cached types are deleted at once.
                CachedItem item = findResource(ResourceType.AnyResource, hObj);

                if (null == item)
                    return (0 != DeleteObject(hObj));

                if (ResourceType.GdiFont == item.nType)
                    return deleteFont(hObj, szFile, iLine);

                return (0 != DeleteObject(hObj));
            }
        }

        public static unsafe void* createFont(int nHeight, int nWidth, int nEscapement, int nOrientation, int fnWeight, uint fdwItalic, uint fdwUnderline, uint fdwStrikeOut, uint fdwCharSet, uint fdwOutPrecision, uint fdwClipPrecision, uint fdwQuality, uint fdwPitchAndFamily, char* lpszFace, sbyte* szFile, int iLine)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                int ixFind;
                CachedItem item = null;
                for (ixFind = 0; ixFind < s_Cache.Count; ixFind++)
                {
                    item = s_Cache[ixFind];
                    if (item.nType != ResourceType.GdiFont) continue;

                    LOGFONT itemFont = item.logFont;

                    // A cached entry is skipped on the first differing field. Flag arguments count
                    // as set only when equal to 1. Byte-sized fields are compared after casting
                    // the argument to byte.
                    if ((itemFont.lfHeight != nHeight) ||
                        (itemFont.lfWidth != nWidth) ||
                        (itemFont.lfEscapement != nEscapement) ||
                        (itemFont.lfOrientation != nOrientation) ||
                        (itemFont.lfWeight != fnWeight) ||
                        ((itemFont.lfItalic ? 1 : 0) != (fdwItalic == 1 ? 1 : 0)) ||
                        ((itemFont.lfUnderline ? 1 : 0) != (fdwUnderline == 1 ? 1 : 0)) ||
                        ((itemFont.lfStrikeOut ? 1 : 0) != (fdwStrikeOut == 1 ? 1 : 0)) ||
                        (((int)itemFont.lfCharSet) != (byte)fdwCharSet) ||
                        (((int)itemFont.lfOutPrecision) != (byte)fdwOutPrecision) ||
                        (((int)itemFont.lfClipPrecision) != (byte)fdwClipPrecision) ||
                        (((int)itemFont.lfQuality) != (byte)fdwQuality) ||
                        (((int)itemFont.lfPitchAndFamily) != (byte)fdwPitchAndFamily))
                        continue;

                    string lfFaceName = item.logFont.lfFaceName;
                    // Face names compare ordinally and ignore case, so "tahoma" matches a cached
                    // "Tahoma".
                    if (0 == String.Compare(lfFaceName, new string(lpszFace), StringComparison.OrdinalIgnoreCase))
                        break;
                }

                void* hHandle;

                // ixFind below Count means the loop broke on a match. That handle is shared and
                // its count raised, so every create must be paired with a delete.
                if (ixFind < s_Cache.Count)
                {
                    hHandle = item.hHandle;
                    item.iUsage += 1;
                    if (null != hHandle)
                        return hHandle;
                }

                // A miss creates a new GDI font. A null result is returned without being cached.
                hHandle = CreateFontW(nHeight, nWidth, nEscapement, nOrientation, fnWeight, fdwItalic, fdwUnderline, fdwStrikeOut, fdwCharSet, fdwOutPrecision, fdwClipPrecision, fdwQuality, fdwPitchAndFamily, lpszFace);

                if (null == hHandle)
                    return hHandle;

                LOGFONT font = new LOGFONT();
                IntPtr hGdiObj = new IntPtr(hHandle);

                // The LOGFONT passed to GetObject is stored with the new entry and becomes the key
                // that later create calls compare against.
                GetObject(hGdiObj, Marshal.SizeOf(typeof(LOGFONT)), font);

                addFontResource(ResourceType.GdiFont, hHandle, font, "CreateFont");

                return hHandle;
            }
        }

        public static unsafe void* createFontIndirect(void* lplf, sbyte* szFile, int iLine)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                int ixFind;
                CachedItem item = null;

                for (ixFind = 0; ixFind < s_Cache.Count; ixFind++)
                {
                    item = s_Cache[ixFind];
                    if (item.nType != ResourceType.GdiFont) continue;

                    LOGFONT itemFont = item.logFont;

                    // Reads the caller's raw LOGFONTW by fixed offsets: five 32-bit ints at 0 to
                    // 19, eight bytes at 20 to 27, then the UTF-16 face name at 28.
                    if ((itemFont.lfHeight != *((int*)lplf)) ||
                        (itemFont.lfWidth != *((int*)((byte*)lplf + 4))) ||
                        (itemFont.lfEscapement != *((int*)((byte*)lplf + 8))) ||
                        (itemFont.lfOrientation != *((int*)((byte*)lplf + 12))) ||
                        (itemFont.lfWeight != *((int*)((byte*)lplf + 16))) ||
                        ((itemFont.lfItalic ? 1 : 0) != (*((byte*)lplf + 20) == 1 ? 1 : 0)) ||
                        ((itemFont.lfUnderline ? 1 : 0) != (*((byte*)lplf + 21) == 1 ? 1 : 0)) ||
                        ((itemFont.lfStrikeOut ? 1 : 0) != (*((byte*)lplf + 22) == 1 ? 1 : 0)) ||
                        ((int)itemFont.lfCharSet != *((byte*)lplf + 23)) ||
                        ((int)itemFont.lfOutPrecision != *((byte*)lplf + 24)) ||
                        ((int)itemFont.lfClipPrecision != *((byte*)lplf + 25)) ||
                        ((int)itemFont.lfQuality != *((byte*)lplf + 26)) ||
                        ((int)itemFont.lfPitchAndFamily != *((byte*)lplf + 27)))
                        continue;

                    string lfFaceName = item.logFont.lfFaceName;
                    // new string(char*) reads the face name up to its NUL terminator.
                    if (0 == String.Compare(lfFaceName, new string((char*)((byte*)lplf + 28)), StringComparison.OrdinalIgnoreCase))
                        break;
                }

                void* hHandle;

                if (ixFind < s_Cache.Count)
                {
                    hHandle = s_Cache[ixFind].hHandle;
                    // unchecked keeps the increment from throwing on overflow even in a checked
                    // build.
                    unchecked { s_Cache[ixFind].iUsage += 1; }
                    if (null != hHandle)
                        return hHandle;
                }

                hHandle = CreateFontIndirectW(lplf);

                if (null == hHandle)
                    return hHandle;

                LOGFONT font = new LOGFONT();
                IntPtr hGdiObj = new IntPtr(hHandle);

                GetObject(hGdiObj, Marshal.SizeOf(typeof(LOGFONT)), font);

                addFontResource(ResourceType.GdiFont, hHandle, font, "CreateFontIndirect");

                return hHandle;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool deleteFont(void* hFont, sbyte* szFile, int iLine)
        {
            if (size() <= 0)
                return true;

            using (new ObjectLock(s_CriticalSection))
            {
                // Example: a font created twice with the same arguments has iUsage 2. The first
                // deleteFont lowers it to 1 and returns true with the handle still alive. The
                // second removes the entry, drops its FontInfo and calls DeleteObject.
                CachedItem item = findResource(ResourceType.GdiFont, hFont);

                if (null != item)
                {
                    // A non-null result means other references remain, so the GDI object must stay
                    // alive.
                    if (null != delResource(item))
                        return true;

                    s_FontInfoDictionary.Remove(item);
                }

                return (0 != DeleteObject(hFont));
            }
        }

        static private unsafe CachedItem addFontResource(ResourceType type, void* hHandle, LOGFONT logFont, string strName)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                CachedItem item = new CachedItem();

                item.nType = type;
                item.iUsage = 1;
                item.hHandle = hHandle;
                item.bSelected = false;
                item.strName = strName;
                item.logFont = logFont;

                s_Cache.Add(item);

                // Returns the entry just appended, which is the last element.
                int nSize = s_Cache.Count - 1;
                return s_Cache[nSize];
            }
        }

        static private CachedItem delResource(CachedItem pItem)
        {
            if (size() <= 0)
                return null;

            using (new ObjectLock(s_CriticalSection))
            {
                int ixFind;

                for (ixFind = 0; ixFind < s_Cache.Count; ixFind++)
                {
                    // The match is by reference, because CachedItem does not overload ==.
                    if (pItem == s_Cache[ixFind])
                        break;
                }

                if (ixFind >= s_Cache.Count)
                    return null;

                // Returns pItem while references remain. It returns null once the entry is
                // removed, and also when pItem is not in the cache.
                int nUsage = pItem.iUsage;
                if (nUsage > 1)
                {
                    pItem.iUsage = nUsage - 1;
                    return pItem;
                }

                s_Cache.Remove(pItem);
            }

            return null;
        }

        static private unsafe CachedItem findResource(ResourceType nType, void* hHandle)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                int ixFind;
                for (ixFind = 0; ixFind < s_Cache.Count; ixFind++)
                {
                    // The AnyResource wildcard matches entries of any type that have the same
                    // handle.
                    if ((((s_Cache[ixFind].nType == nType) || (nType == ResourceType.AnyResource)) &&
                        (s_Cache[ixFind].hHandle == hHandle)))
                        return s_Cache[ixFind];
                }
                return null;
            }
        }
        static private CachedItem findResource(ResourceType nType, string strName)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                int ixFind;
                for (ixFind = 0; ixFind < s_Cache.Count; ixFind++)
                {
                    // Names compare ordinally and ignore case.
                    if ((((s_Cache[ixFind].nType == nType) || (nType == ResourceType.AnyResource)) &&
                        (0 == String.Compare(s_Cache[ixFind].strName, strName, StringComparison.OrdinalIgnoreCase))))
                        return s_Cache[ixFind];
                }
                return null;
            }
        }

        static private CachedItem get(int iIndex)
        {
            using (new ObjectLock(s_CriticalSection))
            {
                // iIndex must lie in 0..Count-1, or the List indexer throws
                // ArgumentOutOfRangeException.
                return s_Cache[iIndex];
            }
        }

        static private int size()
        {
            // Returns 0 when the list does not exist, without taking the lock.
            if (null == s_Cache)
                return 0;

            using (new ObjectLock(s_CriticalSection))
            {
                return s_Cache.Count;
            }
        }

        static string getResourceTypeName(ResourceType nType)
        {
            // Any value other than GdiFont, AnyResource included, reports "unknown".
            switch (nType)
            {
                default:
                    // Unknown
                    return "unknown";
                case ResourceType.GdiFont:
                    // Font
                    return "font";
            }
        }

        /// <summary>
        /// The single lock guarding both s_Cache and s_FontInfoDictionary.
        /// </summary>
        static object s_CriticalSection = new object();
    }
}
