using System;

namespace ixrinia.Recognition
{
    /// <summary>
    /// Controls recognition for this file rather than rely upon the file's properties.
    /// </summary>
    [Flags]
    public enum RecognitionFlags : short
    {
        /// <summary>
        /// Bits combine; None means neither search mode was requested.
        /// </summary>
        None = 0,
        SearchForScreenID = 0x0001, // do the search for screen ids
        SpecificScreenID = 0x0002, // look just for this screen id 
        /// <summary>
        /// Only meaningful together with a screen ID lookup in spectrum mode; otherwise the bit has
        /// no effect described here.
        /// </summary>
        PreserveProperties = 0x0004,  // if spectrum mode, ignore property overrides to screen id

        // Flags the application context (019) and the IDE (042) pass; new distinct bits.
        KeepProperties = 0x0008,
        ClearGraphical = 0x0010,
        Apply = 0x0020,
        GenerateFieldNames = 0x0040,
        AutoRecognize = 0x0080,
        AttemptedRecognition = 0x0100,
        NoSecureProperties = 0x0200,
        UseScreenNameInSessionCommandScreenRecognition = 0x0400
    }
}
