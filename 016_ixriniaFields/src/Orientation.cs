namespace ixrinia.Fields
{

    /// <summary>
    /// Implicit values, zero for horizontal and one for vertical.
    /// </summary>
    public enum Orientation
    {

        OrientHorizontal,
        OrientVertical

    }
}
