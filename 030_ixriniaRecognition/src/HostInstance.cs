/*
 * Mutable per-host settings record; a new instance starts with unknown client type, Graphical
 * recognition and the flag off.
 */
namespace ixrinia.Recognition {
    public class HostInstance {

        /// <summary>
        /// Defaults to 0 until assigned, and nothing here checks that values are unique.
        /// </summary>
        public int ID { get; set; }
        public ClientType ClientType { get; set; } = ClientType.ClientUnknown;
        public RecognitionLevel RecogLevel { get; set; } = RecognitionLevel.Graphical;
        public bool IsSuperEmulatorMode { get; set; } = false;
    }
}
