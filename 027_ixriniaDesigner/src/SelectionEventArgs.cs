using System.Windows;

namespace ixrinia.Designer
{
    /// <summary>
    /// Event arguments providing the enclosure rectangle of a selection operation.
    /// </summary>
    public class SelectionEventArgs : System.EventArgs
    {
        #region Public and Internal Properties
        /// <summary>
        /// Gets or sets the selection mode.
        /// </summary>
        public SelectionMode Mode { get; set; }
        /// <summary>
        /// Gets or sets the selection rectangle.
        /// </summary>
        public Rect Rect { get; set; }
        /// <summary>
        /// Gets or sets the cursor position carried with the selection.
        /// </summary>
        public Point CursorPosition { get; set; }
        #endregion
    }
}
