/*
 * Hook taking a code, a name and an element, returning a bool.
 */
namespace ixrinia.Runtime
{
    public delegate bool ParserHookHandler(int code, string name, string element);
}
