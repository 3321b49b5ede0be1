// Stand-in for ADODB._Recordset / Recordset / RecordsetClass (ADODB interop, not available here):
// the members ixrinia calls, passed late-bound to an "ADODB.Recordset" COM object.
namespace ADODB
{
    public interface _Recordset
    {
        CursorLocationEnum CursorLocation { get; set; }
        CursorTypeEnum CursorType { get; set; }
        LockTypeEnum LockType { get; set; }
        bool EOF { get; }
        int State { get; }
        Fields Fields { get; }
        Properties Properties { get; }
        object Filter { get; set; }
        string Index { get; set; }
        object Source { get; }
        void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1);
        void MoveNext();
        bool Supports(CursorOptionEnum CursorOptions);
        void Close();
    }

    /// <summary>
    /// There is no CoClass attribute here either, so write new RecordsetClass(), not new
    /// Recordset().
    /// </summary>
    public interface Recordset : _Recordset
    {
    }

    public class RecordsetClass : Recordset
    {
        internal readonly dynamic Com;

        public RecordsetClass()
        {
            Com = ComObject.Create("ADODB.Recordset");
        }

        internal RecordsetClass(object com)
        {
            Com = com;
        }

        public CursorLocationEnum CursorLocation { get => (CursorLocationEnum)(int)Com.CursorLocation; set => Com.CursorLocation = (int)value; }
        public CursorTypeEnum CursorType { get => (CursorTypeEnum)(int)Com.CursorType; set => Com.CursorType = (int)value; }
        public LockTypeEnum LockType { get => (LockTypeEnum)(int)Com.LockType; set => Com.LockType = (int)value; }
        public bool EOF => (bool)Com.EOF;
        public int State => (int)Com.State;
        public Fields Fields => new Fields(Com.Fields);
        public Properties Properties => new Properties(Com.Properties);
        public object Filter { get => (object)Com.Filter; set => Com.Filter = value; }
        public string Index { get => (string)Com.Index; set => Com.Index = value; }
        public object Source => (object)Com.Source;

        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            // Wrappers of this stub are not COM objects, so Unwrap hands their inner objects to
            // ADO; the interop classes are themselves COM objects and are passed as they are.
            Com.Open(ComObject.Unwrap(Source), ComObject.Unwrap(ActiveConnection), (int)CursorType, (int)LockType, Options);
        }

        public void MoveNext()
        {
            Com.MoveNext();
        }

        public bool Supports(CursorOptionEnum CursorOptions)
        {
            return (bool)Com.Supports((int)CursorOptions);
        }

        public void Close()
        {
            Com.Close();
        }
    }
}
