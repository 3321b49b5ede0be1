/*
 * Options passed to the telnet client factory, holding only the environment-initialise callback.
 */
namespace ixrinia.Communications
{
    public struct TelnetClientOptions
    {
        public InitialiseTelnetClientEnvironmentAsyncDelegate IntialiseEnvironmentAsyncCallback { get; set; }
    }
}
