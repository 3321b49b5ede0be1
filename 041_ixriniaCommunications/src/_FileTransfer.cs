/*
 * Mutable struct of file-transfer settings; its lists are references, so copies share them, and a
 * default instance has them null.
 */
using System.Collections.Generic;

namespace ixrinia.Communications
{
    internal struct _FileTransfer
    {
        public bool bAnonymous;
        public bool bDownloadLibraries;
        public string emailAddress;
        public bool bPassive;
        public string initialPath;
        public List<FtpListFormat> pListFormats;
        public List<FtpLibrary> pLibraries;
    }
}
