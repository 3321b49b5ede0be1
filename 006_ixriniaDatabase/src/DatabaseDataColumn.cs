using ixrinia.Fields.Interfaces;

namespace ixrinia.Database
{
    /// <summary>
    /// Represents the column of a data table.
    /// </summary>
    public class DatabaseDataColumn : IDataColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDataColumn"/>.
        /// </summary>
        /// <param name="field">
        /// The database field from which to populate the column.
        /// </param>
        public DatabaseDataColumn(IDbField field)
        {
            Name = field.Name;
            Caption = field.ColumnHeading;
            Length = field.DefinedSize;
            DataType = (int)field.Type;
            // When HasPrecision is false, Precision stays null.
            if (field.HasPrecision) Precision = field.Precision;
        }

        /// <summary>
        /// The name of the column.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// A representation of the name of the column.
        /// </summary>
        public string Caption { get; private set; }
        /// <summary>
        /// The type of the data for the column.
        /// </summary>
        public int DataType { get; private set; }
        /// <summary>
        /// The defined size of the data.
        /// </summary>
        public int Length { get; private set; }
        /// <summary>
        /// The numeric precision of the column, or null when the field has none.
        /// </summary>
        public int? Precision { get; private set; }
    }
}
