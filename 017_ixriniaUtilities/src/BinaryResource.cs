/*
 * Reads a native Win32 resource embedded in an assembly's file and returns its bytes as a
 * MemoryStream. Both public overloads end in ExtractBinResource. It gets a module handle for the
 * assembly's path, then finds, loads and locks the resource through kernel32, and copies its bytes
 * into a managed array. Every failing step after the module lookup throws PlatformException with
 * the last Win32 error code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ixrinia.Utilities
{
    public class BinaryResource
    {
        public static Stream ExtractBinResourceStream(Assembly assembly, string strCustomResName, int nResourceId)
        {
            return new MemoryStream(ExtractBinResource(assembly, strCustomResName, nResourceId));
        }
        public static Stream ExtractBinResourceStream(Assembly assembly, ResourceTypes resourceType, int nResourceId)
        {

            // Numeric resource types are passed as "#n" strings, which FindResource reads as
            // integer identifiers, so Bitmap gives "#2".
            string strCustomResName = string.Format("#{0}", (int)resourceType);

            return new MemoryStream(ExtractBinResource(assembly, strCustomResName, nResourceId));
        }
        private static Byte[] ExtractBinResource(Assembly assembly, string strCustomResName, int nResourceId)
        {
            string strFilePath = assembly.Location;

            // Reuses the module if the process already has it loaded; otherwise LoadLibrary maps
            // it, and the handle is not released here.
            IntPtr dllinst = _GetModuleHandle(strFilePath);
            if (dllinst == IntPtr.Zero)
            {
                dllinst = _LoadLibrary(strFilePath);
            }
            // Numeric resource ids get the same "#n" form, so id 101 is looked up as "#101".
            string strResourceId = string.Format("#{0}", nResourceId);
            IntPtr hResInfo = _FindResource(dllinst, strResourceId, strCustomResName);
            if (hResInfo == IntPtr.Zero)
            {
                throw new PlatformException((uint)Marshal.GetLastWin32Error());

            }
            IntPtr hResData = _LoadResource(dllinst, hResInfo);
            if (hResData == IntPtr.Zero)
            {
                throw new PlatformException((uint)Marshal.GetLastWin32Error());

            }
            // The locked bytes live inside the mapped module, so they are copied into a managed
            // array before returning.
            IntPtr dwBinaryBuffer = _LockResource(hResData);
            if (dwBinaryBuffer == IntPtr.Zero)
            {
                throw new PlatformException((uint)Marshal.GetLastWin32Error());

            }
            // A zero size is treated as failure, so an empty resource cannot be extracted.
            uint dwSize = _SizeofResource(dllinst, hResInfo);
            if (dwSize == 0)
            {
                throw new PlatformException((uint)Marshal.GetLastWin32Error());

            }
            Byte[] aby = new Byte[dwSize];

            if (dwBinaryBuffer != IntPtr.Zero)
            {

                Marshal.Copy(dwBinaryBuffer, aby, 0, (int)dwSize);

            }
            return aby;
        }
        /// <summary>
        /// SetLastError is what lets Marshal.GetLastWin32Error report the code from the failing
        /// call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindResourceW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr _FindResource(IntPtr hModule, string lpName, string lpType);
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _GetModuleHandle(string lpModuleName);
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", SetLastError=true, CharSet = CharSet.Unicode)]
        private static extern IntPtr _LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll", EntryPoint = "LockResource", SetLastError = true)]
        private static extern IntPtr _LockResource(IntPtr hResData);
        [DllImport("kernel32.dll", EntryPoint = "LoadResource", SetLastError = true)]
        private static extern IntPtr _LoadResource(IntPtr hModule, IntPtr hResInfo);
        [DllImport("kernel32.dll", EntryPoint = "SizeofResource", SetLastError = true)]
        private static extern uint _SizeofResource(IntPtr hModule, IntPtr hResInfo);

        /// <summary>
        /// Values are Win32 resource type numbers, and only the bitmap type is defined.
        /// </summary>
        public enum ResourceTypes
        {
            Bitmap = 2
        }
    }
}
