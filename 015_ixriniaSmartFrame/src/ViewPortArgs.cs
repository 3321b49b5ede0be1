using System;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// View port changed event args. These args are passed when web page's view port changed.
    /// </summary>
    public class ViewPortArgs : EventArgs
    {
        /// <summary>
        /// Constructor for ViewPortArgs.
        /// </summary>
        /// <param name="width">View port width.</param>
        /// <param name="height">View port height.</param>
        public ViewPortArgs(int width, int height)
        {
            // The values are passed through as the page sent them; no range check is made, so zero
            // or negative sizes reach handlers unchanged.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// View port height.
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// View port width.
        /// </summary>
        public int Width { get; }
    }
}
