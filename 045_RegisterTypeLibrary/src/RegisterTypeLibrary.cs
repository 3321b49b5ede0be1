/*
 * Registers a COM type library file from the command line through oleaut32. The first argument is
 * made absolute, checked for existence, loaded with LoadTypeLib, then registered for the current
 * user or, with "/a", machine-wide. The exit code is 0 on success and 1 on any failure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RegisterTypeLibrary
{
    internal class RegisterTypeLibrary
    {
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadTypeLib", ExactSpelling = true)]
        private static extern int LoadTypeLib(string fileName, out ITypeLib typeLib);

        /// <summary>
        /// RegisterTypeLib writes to the machine-wide registry and usually needs administrative
        /// rights, while RegisterTypeLibForUser below writes under the current user only.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "RegisterTypeLib")]
        private static extern int RegisterTypeLib(ITypeLib ptlib, [In, MarshalAs(UnmanagedType.BStr)] string szFullPath, [MarshalAs(UnmanagedType.BStr), In] string szHelpDir);
        [DllImport("oleaut32.dll", EntryPoint = "RegisterTypeLibForUser")]
        private static extern int RegisterTypeLibForUser(ITypeLib ptlib, [MarshalAs(UnmanagedType.BStr), In] string szFullPath, [In, MarshalAs(UnmanagedType.BStr)] string szHelpDir);
        private static int Main(string[] args)
        {
            if (args.Length < 1 || String.IsNullOrEmpty(args[0]))
            {
                Console.WriteLine("RegisterTypeLibrary <typelibpath>");
                return 1;
            }

            bool appliesToSystem = false;
            // "/a" counts only as the second of exactly two arguments; with three arguments or any
            // other flag, registration stays per user.
            if ( (args.Length) == 2 && (args[1] == "/a"))
            {
                Console.WriteLine("RegisterTypeLibrary will apply to System registry.");
                appliesToSystem = true;
            }

            // The path given to registration is stored in the registry, so a relative path is
            // resolved against the current directory first.
            string fileName = Path.GetFullPath(args[0]);

            if (!File.Exists(fileName))
            {
                Console.WriteLine("The Type library \"{0}\" does not exist!", fileName);
                return 1;
            }

            ITypeLib typeLib;
            int hr = LoadTypeLib(fileName, out typeLib);
            // HRESULTs signal failure with negative values; zero and positive success codes pass.
            if (hr < 0)
            {
                Console.WriteLine("Failed to load type library. Error: {0}.", hr);
                return 1;
            }

            if (appliesToSystem)
            {
                hr = RegisterTypeLib(typeLib, fileName, null);
            } else
            {
                hr = RegisterTypeLibForUser(typeLib, fileName, null);
            }
            
            if (hr < 0)
            {
                Console.WriteLine("Failed to register type library. Error: {0}.", hr);
                return 1;
            }

            Console.WriteLine("Registered type library \"{0}\".", fileName);

            return 0;
        }
    }
}
