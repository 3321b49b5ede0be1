/*
 * File access kinds numbered 0 to 2; AS400FileInfo.FileType stores one.
 */
namespace ixrinia.Database
{
    internal enum DDMFileType
    {
        SEQUENTIAL,
        KEYED,
        RECNUM
    }
}
