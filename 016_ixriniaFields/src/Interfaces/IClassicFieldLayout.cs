namespace ixrinia.Fields.Interfaces
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Interface for classic, textual field layouts.
    /// </summary>
    public interface IClassicFieldLayout : IFieldLayout, IFixedLayout
    {
        /// <summary>
        /// If this field contributes to the field alignment, the <see cref="AlignPos"/> is the preferred column where the
        /// text should end.
        /// </summary>
        Int32? AlignPos { get; }

        /// <summary>
        /// Font size in points.
        /// </summary>
        int FontSize
        {
            // Measured in points, unlike the pixel sizes below.
            get;
        }

        /// <summary>
        /// Font character height in pixels. Use <see cref="UpdateFont"/> to update the char height and character width.
        /// </summary>
        int FontCharHeight
        {
            // Only changes after UpdateFont is called.
            get;
        }

        /// <summary>
        /// Font average character width in pixels. Use <see cref="UpdateFont"/> to update the char height and
        /// character width.
        /// </summary>
        int FontCharAvgWidth
        {
            // Average rather than maximum width, so proportional text can measure wider than
            // length times this value.
            get;
        }

        /// <summary>
        /// The font name
        /// </summary>
        string FontName
        {
            // Name of the current font, which should be one of FontFamilies.
            get;
        }

        /// <summary>
        /// The list of fonts that are available on the system. This list will be asked from the different layout engines.
        /// For example, the classic engine will return raster fonts (forever monospaced). Canvas will return the installed
        /// fonts.
        /// </summary>
        string[] FontFamilies
        {
            // Which fonts appear here depends on the layout engine in use.
            get;

        }

        /// <summary>
        /// Calculates the space required to draw a given text on the screen. This is required on text-based layouts to properly
        /// expand the parent screen and aligns on the correct columns.
        /// </summary>
        Size CalculateTextSize(string text);

        /// <summary>
        /// Update the field if it relies on a dynamic font.
        /// </summary>
        void UpdateFont();

        
    }
}
