/*
 * Fetches the global named "App" as an IApplicationObject, returning null when that entry is not
 * one.
 */
using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
    public static class GlobalObjectCollectionExtensions
    {
        #region Method: AppObject
        public static IApplicationObject AppObject(this IGlobalObjectCollection globals)
        {
            return globals["App"] as IApplicationObject;
        }
        #endregion
    }
}
