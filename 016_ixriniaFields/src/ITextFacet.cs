using System;

namespace ixrinia.Fields
{
    /// <summary>
    /// Optional text facet for controls
    /// </summary>
    public interface ITextFacet
    {
        /// <summary>
        /// Gets or sets the maximum input length accepted by a text box
        /// </summary>
        int MaxLength { get; set; }
        /// <summary>
        /// Gets or sets the text for the control
        /// </summary>
        string Text { get; set; }
        /// <summary>
        /// Validates the contents of the Text property
        /// </summary>
        /// <param name="text">Text to validate</param>
        /// <param name="exception">Exception from the validation process</param>
        /// <returns>True if passes validation otherwise False if fails</returns>
        bool Validate(ref string text, out Exception exception);
    }
}
