/*
 * Open modes 0 to 2; DDM_READ_ONLY is a second name for READ_ONLY.
 */
namespace ixrinia.Database
{
    internal enum DDMOpenType
    {
        READ_ONLY,
        READ_WRITE,
        WRITE_ONLY,
        DDM_READ_ONLY = READ_ONLY
    }
}
