using System;

namespace ixrinia.Recognition {
	/// <summary>
	/// Local argument type for the RecognitionLevelChangedEvent
	/// </summary>
    public class RecognitionLevelChangedEventArgs : EventArgs {
        /// <summary>
        /// The level carried is the new value that has just been stored.
        /// </summary>
        public RecognitionLevelChangedEventArgs(RecognitionLevel recognitionLevel) {
            RecognitionLevel = recognitionLevel;
        }
        public RecognitionLevel RecognitionLevel { get; }
    }
}
