using System;

namespace ixrinia.Recognition {
    /// <summary>
    /// Holds per-session recognition settings; only changes to the recognition level raise an
    /// event.
    /// </summary>
    public class RecognitionConfiguration {
        /// <summary>
        /// The ID of this Recognition instance;
        /// </summary>
        public int ID {
            get;
            set;
        }

        /// <summary>
        /// Specifies the client type of the session associated with this Recognition instance;
        /// </summary>
        public ClientType ClientType {
            get;
            set;
        } = ClientType.ClientUnknown;

        /// <summary>
        /// This is off by default.
        /// </summary>
        public bool IsSuperEmulatorMode { get; set; } = false;

        /// <summary>
        /// Specifies the Recognition Level to use
        /// </summary>
        private RecognitionLevel m_RecogLevel = RecognitionLevel.Graphical;
        public RecognitionLevel RecogLevel {
            get => m_RecogLevel;

            set {
                // Assigning the same level raises no event, so handlers fire only on a real
                // change.
                if (m_RecogLevel != value) {
                    m_RecogLevel = value;
                    // The field is updated before the event fires, so handlers that read
                    // RecogLevel see the new value.
                    RecogLevelChanged?.Invoke(this, new RecognitionLevelChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Raised when the recognition level is changed
        /// </summary>
        public event EventHandler<RecognitionLevelChangedEventArgs> RecogLevelChanged;

    }
}
