/*
 * Delegate for a parameterless notification that a batch start was reached.
 */
namespace ixrinia.Communications
{
    public delegate void BatchStartReachedHandler();
}
