/*
 * Wraps the Windows ExpandEnvironmentStrings call, which replaces %NAME% references in a string
 * with the values of those environment variables.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ixrinia.Utilities {
    public class EnvironmentStrings {
        [DllImport( "kernel32.dll" , CharSet = CharSet.Auto , SetLastError = true )]
        public static extern int ExpandEnvironmentStrings( [MarshalAs( UnmanagedType.LPTStr )] string source , [Out] StringBuilder destination , int size );

        /// <summary>
        /// Expands the environment variable references in the input string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <remarks>
        /// PInvoke declarations from http://www.pinvoke.net/default.aspx/kernel32/ExpandEnvironmentStrings.html
        /// </remarks>
        public static string Expand( string input ) {
            // The zero-size buffer makes the first call only report the length needed, not write
            // any text.
            int size = ExpandEnvironmentStrings( input , new StringBuilder( "" ) , 0 );
            if(size<0) {
                throw new InvalidOperationException();
            }

            // The second call gets a buffer one character larger than the reported size, and that
            // capacity is passed as the size limit.
            var dest = new StringBuilder( (size + 1) );
            size = ExpandEnvironmentStrings( input , dest , size + 1 );
            if(size<0) {
                throw new InvalidOperationException();
            }

            return dest.ToString();
        }
    }
}
