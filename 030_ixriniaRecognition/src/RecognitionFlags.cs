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
        PreserveProperties = 0x0004  // if spectrum mode, ignore property overrides to screen id
    }
}
