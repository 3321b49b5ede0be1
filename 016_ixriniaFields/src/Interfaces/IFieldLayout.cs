namespace ixrinia.Fields.Interfaces
{
    /// <summary>
    /// Defines the base interface for layouting a field.
    /// </summary>
    public interface IFieldLayout
    {
        /// <summary>
        /// Applies the layout properties to the field.
        /// </summary>
        void ApplyLayout();

        /// <summary>
        /// Copies layout values from another layout into this one.
        /// </summary>
        void Copy(IFieldLayout fieldLayout);

        /// <summary>
        /// Resets the layout back to the defaults contained in the display file. This is typically called before \ref ApplyLayout.
        /// </summary>
        void ResetLayout();

    }

    /// <summary>
    /// Interface for fixed layouts that allow the addressing of a widget (field) anywhere on the screen by absolute coordinates
    /// (left, width, top, height).
    /// </summary>
    public interface IFixedLayout
    {
        /// <summary>
        /// Absolute position and size in screen coordinates.
        /// </summary>
        int Left { get; set; }
        int Height { get; set; }
        int Top { get; set; }
        int Width { get; set; }
    }
}
