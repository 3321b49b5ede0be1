/*
 * Callback handed a single HostScreenDataQueueEntry; it returns nothing.
 */
namespace ixrinia.Communications
{
    public delegate void UpdateHandler(HostScreenDataQueueEntry update);
}
