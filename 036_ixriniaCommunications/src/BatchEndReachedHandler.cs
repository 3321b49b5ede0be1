/*
 * Delegate for a parameterless notification that a batch end was reached.
 */
namespace ixrinia.Communications
{
    public delegate void BatchEndReachedHandler();
}
