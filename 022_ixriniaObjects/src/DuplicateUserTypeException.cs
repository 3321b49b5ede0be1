/*
 * Exception carrying the NewlookObjects_DuplicateUserTypeError code, with the duplicated type's
 * name as message argument.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
namespace ixrinia.Objects
{
    public class DuplicateUserTypeException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        public DuplicateUserTypeException(string strTypeName)
        : base(RuntimeErrors.NewlookObjects_DuplicateUserTypeError,strTypeName)
        {
        }
    }
}
