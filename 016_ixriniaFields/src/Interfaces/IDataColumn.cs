/*
 * Read-only column description; Precision is nullable, unlike the integer Length and DataType.
 */
namespace ixrinia.Fields.Interfaces
{
    public interface IDataColumn
    {
        string Name { get; }
        string Caption { get; }
        int DataType { get; }
        int Length { get; }
        int? Precision { get; }


    }
}
