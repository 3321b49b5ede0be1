/*
 * Callback type through which a host picks the ErrorAction for a RuntimeError.
 */
namespace ixrinia.Runtime
{
    public delegate ErrorAction ErrorHandler(RuntimeContext context, RuntimeError runtimeError);
}
