
/*
 * RuntimeException subtype built from a CString message only, without a code.
 */
namespace as400recio
{
    public class SecurityException : RuntimeException
    {
        public SecurityException(CString message)
            : base(message)
        {
        }
    }
}
