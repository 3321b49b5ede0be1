/*
 * Row of cells read as objects by column name, also enumerable.
 */
namespace ixrinia.Fields.Interfaces
{
    using System.Collections;

    public interface IDataRow : IEnumerable
    {
        object this[string name] { get; }
    }
}
