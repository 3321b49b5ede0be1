/*
 * Connection stages in rising order, from none through licensing and connecting to connected.
 */
namespace ixrinia.Communications
{
    public enum HostConnectionStage
    {
        None = 0,
        EstablishingLicense = 1,
        Connecting = 2,
        Connected = 3
    }
}
