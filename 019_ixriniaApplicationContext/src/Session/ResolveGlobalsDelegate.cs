using ixrinia.Runtime;

namespace ixrinia.ApplicationContext.Session
{
    /// <summary>
    /// Delegate used to dereference <see cref="IGlobalObjectCollection"/> from the runtimne.
    /// </summary>
    /// <returns>A <see cref="IGlobalObjectCollection"/>.</returns>
    public delegate IGlobalObjectCollection ResolveGlobalsDelegate();
}
