using System.Collections.Generic;

namespace ixrinia.Objects
{
    /// <summary>
    /// Defines the parameters for the error function for which the user handles type errors of input property values.
    /// </summary>
    /// <param name="listTypeExceptionData">List of TypeExceptionData objects that hold the exceptions, row numbers, columns, property codes and property types.</param>
    public delegate void PropertyTypeErrorCallbackDelegate(List<TypeExceptionData> listTypeExceptionData);
}
