/*
 * Groups the state kept for one open file: the AS400File and its Record, open options, record and
 * field counts, file and field descriptions, and the bof, eof, updateAllowed and editMode flags.
 */
using as400recio;
namespace ixrinia.Database
{
    internal struct AS400FileInfo
    {
        public string pszFileName;
        public AS400File pFile;
        public DDMFileType FileType;
        public DDMOpenType OpenType;
        public DDMCommitLockLevel CommitLockLevel;
        public bool binAsChar;
        public int numberOfRecords;
        public int numberOfFields;
        public int numberOfKeyFields;
        public DDMFileInfo pFileInfo;
        public DDMFieldInfo[] pFieldInfo;
        public Record pRec;
        public bool bof;
        public bool eof;
        public bool updateAllowed;
        public DDMEditMode editMode;
    }
}
