namespace ixrinia.Fields
{

    /// <summary>
    /// Starts at one, so zero is not a valid format.
    /// </summary>
    public enum PrintFormat
    {

        PrintImage = 1,

        PrintText = 2

    }

}
