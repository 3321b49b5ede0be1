namespace ixrinia.Fields
{
   
    /// <summary>
    /// Says which screen event caused a load: open, receive or refresh.
    /// </summary>
    public enum LoadEventType
    {
        Open,
        Receive,
        Refresh,
        // A screen made active or master again after it was loaded (037's DisplayManagerViewModel).
        Activation
    }
}
