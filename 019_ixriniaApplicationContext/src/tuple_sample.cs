/*
 * Bundles copied field data for later reuse. A property is kept as a code, type and value triple,
 * tagged either with a field ID or with a host row, column and length. Alternatively, the entry
 * carries a whole cloned field.
 */
namespace ixrinia.ApplicationContext
{
  using ixrinia.Objects;

  public struct CodeTypeValueTuple
  {
    public ushort PropertyCode, PropertyType;
    public object PropertyValue;
    public CodeTypeValueTuple(ushort prop, ushort type, object value)
    {
      PropertyCode = prop;
      PropertyType = type;
      PropertyValue = value;
    }
  }
  internal struct Transient
  { public uint ID;
    public int Row, Column, Length;
    public Field CopyOfField;
    /// <summary>
    /// Null only when the entry holds a cloned field instead.
    /// </summary>
    public CodeTypeValueTuple? CopyOfProperty;
    public Transient(uint dwID, Property pProp)
    { ID = dwID;
      Row = 0;
      Column = 0;
      Length = 0;
      CopyOfField = null;
      // The type code is narrowed to a byte before being widened, so only its low eight bits
      // survive; for example, 258 becomes 2.
      CopyOfProperty = new CodeTypeValueTuple((ushort)pProp.PropertyCode,(byte)pProp.PropertyTypeCode,pProp.Value);
    }
    public Transient(int iColumn, int iRow, int iLen, Property pProp)
    { ID = 0;
      Row = iRow;
      Column = iColumn;
      Length = iLen;
      CopyOfField = null;
      CopyOfProperty = new CodeTypeValueTuple((ushort)pProp.PropertyCode, (byte)pProp.PropertyTypeCode, pProp.Value);
    }
    public Transient(Field field)
    { ID = (uint)field.ID;
      Row = field.HostField.Row;
      Column = field.HostField.Column;
      Length = field.HostField.Length;
      // A clone is stored, so later edits to the source field do not reach this copy.
      CopyOfField = field.Clone();
      CopyOfProperty = null;
    }
  }
}
