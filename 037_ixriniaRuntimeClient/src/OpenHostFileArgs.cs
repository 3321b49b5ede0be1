/*
 * Event data that carries a host file path and an OpenFileChange value, both set once by the
 * constructor and read-only afterwards.
 */
using System;

namespace ixrinia.RuntimeClient
{
    public class OpenHostFileArgs:EventArgs
    {
        public string HostFile { get; }
        public OpenFileChange Change { get; }
        public OpenHostFileArgs(string hostFile,OpenFileChange change)
        {
            HostFile = hostFile;
            Change = change;
        }
    }
}
