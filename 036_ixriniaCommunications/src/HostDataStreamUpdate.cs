/*
 * Pairs a WhatsUpdated value with StatusIndicators in read-only properties set once by the
 * constructor.
 */
namespace ixrinia.Communications
{
    public struct HostDataStreamUpdate
    {
        public WhatsUpdated WhatsUpdated { get; }
        public StatusIndicators Status { get; }

        public HostDataStreamUpdate(WhatsUpdated whatsUpdated, StatusIndicators status)
        {
            WhatsUpdated = whatsUpdated;
            Status = status;
        }
    }
}
