/*
 * Parameterless delegate raised as a notification that something was closed.
 */
namespace ixrinia.Communications
{
    public delegate void ClosedHandler();
}
