/*
 * Library, file and member names; AS400FileInfo.pFileInfo holds one.
 */
namespace ixrinia.Database
{
    internal struct DDMFileInfo
    {
        public string pszLibrary;

        public string pszFile;

        public string pszMember;
    }
}
