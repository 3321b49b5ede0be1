using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ixrinia.Common
{
    /// <summary>
    /// This class produces the locally defined Win 32 PInovke functions which are used instead of the more complex interface presented using the ixrinia.resource* namespaces in this DLL assembly. The decision was taken during testing to simplify the API rather than try to have all of this DLL be pretty developed. 
    /// </summary>
    
    public class PInvoke
    {
        #region DllImports

         /// <summary>
         /// Returns a handle to the resource information block, or IntPtr.Zero when the name or
         /// type is not found; with SetLastError set, Marshal.GetLastWin32Error gives the reason.
         /// </summary>
         [DllImport("kernel32.dll", EntryPoint = "FindResourceW", CharSet = CharSet.Unicode, SetLastError = true)]
         public static extern  IntPtr _FindResource(IntPtr hModule, string lpName, string lpType);

         [DllImport("kernel32.dll", EntryPoint = "SizeofResource", SetLastError = true)]
         public static extern  uint _SizeofResource(IntPtr hModule, IntPtr hResInfo);

         /// <summary>
         /// Writes at most nBufferMax characters including the terminator, so the StringBuilder
         /// capacity must be at least nBufferMax. Returns the number of characters copied, or zero
         /// when the string is absent.
         /// </summary>
         [DllImport("user32.dll", EntryPoint = "LoadStringW", CharSet = CharSet.Unicode, SetLastError = true)]
         public static extern int _LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

         /// <summary>
         /// Gives a pointer to the first byte of the resource; its length comes from
         /// SizeofResource, not from a terminator.
         /// </summary>
         [DllImport("kernel32.dll", EntryPoint = "LockResource", SetLastError = true)]
         public static extern  IntPtr _LockResource(IntPtr hResData);

         [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true)]
         public static extern  IntPtr _LoadLibrary(string lpFileName);

        /// <summary>
        /// Does not add a reference count, so the handle must not be passed to FreeLibrary.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode)]
        public static extern IntPtr _GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", EntryPoint = "LoadResource", SetLastError = true)]
         public static extern  IntPtr _LoadResource(IntPtr hModule, IntPtr hResInfo);

        #endregion
    }
}
