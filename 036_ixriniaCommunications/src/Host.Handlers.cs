/*
 * Declares two callback shapes: one with no arguments and one that receives a
 * HostScreenDataQueueEntry.
 */
namespace ixrinia.Communications
{
    public delegate void NextScreenHandler();

    public delegate void UpdateHandler(HostScreenDataQueueEntry update);
}
