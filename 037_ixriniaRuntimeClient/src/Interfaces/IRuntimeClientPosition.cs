namespace ixrinia.RuntimeClient.Interfaces
{
    /// <summary>
    /// Window placement in device-independent units, read and written so the client can restore its
    /// position.
    /// </summary>
    public interface IRuntimeClientPosition
    {
        /// <summary>
        /// Left position of runtime client.
        /// </summary>
        int Left { get; set; }
        
        /// <summary>
        /// Top position of runtime client.
        /// </summary>
        int Top { get; set; }

        /// <summary>
        /// Width of runtime client.
        /// </summary>
        int Width { get; set; }
        
        /// <summary>
        /// Height of runtime client.
        /// </summary>
        int Height { get; set; }
    }
}
