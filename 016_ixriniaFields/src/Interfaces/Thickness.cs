namespace ixrinia.Fields.Interfaces
{
    /// <summary>
    /// Space in pixels around the fields of a screen layout, one value per side.
    /// </summary>
    public struct Thickness
    {
        public Thickness(int uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        /// <summary>
        /// The horizontal value goes to left and right, the vertical one to top and bottom.
        /// </summary>
        public Thickness(int horizontal, int vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }

        public int Top { get; }

        public int Right { get; }

        public int Bottom { get; }
    }
}
