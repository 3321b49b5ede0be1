/*
 * Holds one client setting in a struct, so assignments copy it.
 */
namespace ixrinia.SmartFrame
{
    public struct SmartFrameClientOptions
    {
        /// <summary>
        /// Null unless set, including in a default-constructed instance.
        /// </summary>
        public string MultiSessionEventsFilter { get; set; }
    }
}
