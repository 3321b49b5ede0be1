namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// A named and typed argument of a web service call.
    /// </summary>
    public interface IArgument
    {
        string Name { get; }
        string Type { get; }
    }
}
