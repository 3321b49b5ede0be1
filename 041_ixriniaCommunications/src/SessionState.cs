/*
 * Busy is 0 and NotBusy is 1, so an unset SessionState reads as Busy.
 */
namespace ixrinia.Communications
{
    public enum SessionState : int
    {
        Busy = 0,
        NotBusy = 1
    };
}
