/*
 * Exception carrying the NewlookObjects_InvalidUserTypeElementError code, with the type name and
 * the element number as text for message arguments. The second constructor also keeps the causing
 * exception.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
namespace ixrinia.Objects
{
    public class InvalidUserTypeElementException : NewlookRuntimeEnumException<RuntimeErrors>
    {
        public InvalidUserTypeElementException(string strTypeName, int iElement)
        : base(RuntimeErrors.NewlookObjects_InvalidUserTypeElementError,strTypeName,Convert.ToString(iElement))
        {
        }
        public InvalidUserTypeElementException(string strTypeName, int iElement,Exception innerException)
        : base(RuntimeErrors.NewlookObjects_InvalidUserTypeElementError,innerException,strTypeName, Convert.ToString(iElement))
        {
        }
    }
}
