/*
 * Describes one column of a record set: its name, type, sizes, key flag, optional attributes, a
 * settable Value, and a property map keyed by DbFieldProperty.
 */
using ixrinia.Objects;
using System.Collections.Generic;

namespace ixrinia.Database
{
    public interface IDbField
    {
        /// <summary>
        /// Each Has flag tells whether its paired value, such as CCSID, scale or precision,
        /// applies.
        /// </summary>
        bool HasCCSID { get; }
        int CCSID { get; }
        string ColumnHeading { get; }
        int ActualSize { get; }
        int DefinedSize { get; }
        bool IsKey { get; }
        string Name { get; }
        bool HasNumericScale { get; }
        int NumericScale { get; }
        bool HasPrecision { get; }
        bool Optimize { get; }
        int Precision { get; }
        DBFieldTypes Type { get; }
        Value Value { get; set; }
        IReadOnlyDictionary<DbFieldProperty, Value> Properties { get; }
    }
}
