/*
 * Fetches the "System" global as ISystemObject, giving null when that entry is another type.
 */
using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
    public static class SystemObjectExtensions
    {
        public static ISystemObject SystemObject(this IGlobalObjectCollection globals)
        {
            return globals["System"] as ISystemObject;
        }
    }
}
