namespace ixrinia.Fields.Interfaces
{
    using System;

    /// <summary>
    /// A source of table data (a database query, an SQL request, a grid) that list, grid and
    /// chart fields subscribe to; it sends a new table whenever its data changes.
    /// </summary>
    public interface IDataSource : IObservable<IDataTable>
    {
    }
}
