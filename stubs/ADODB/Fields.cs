// Stand-in for ADODB.Fields / Field / Properties / Property (ADODB interop, not available here):
// collection items read late-bound from the ADO COM collections by name or position.
namespace ADODB
{
    /// <summary>
    /// In the interop assembly these are COM interfaces; here they are classes, and each indexer
    /// read wraps the item anew.
    /// </summary>
    public class Fields
    {
        private readonly dynamic m_Com;

        internal Fields(object com)
        {
            m_Com = com;
        }

        public int Count => (int)m_Com.Count;

        public Field this[object Index] => new Field((object)m_Com[Index is System.Enum ? (object)System.Convert.ToInt32(Index) : Index]);
    }

    public class Field
    {
        private readonly dynamic m_Com;

        internal Field(object com)
        {
            m_Com = com;
        }

        public string Name => (string)m_Com.Name;
        public int DefinedSize => (int)m_Com.DefinedSize;
        public DataTypeEnum Type => (DataTypeEnum)(int)m_Com.Type;
        public object Value { get => (object)m_Com.Value; set => m_Com.Value = value; }
    }

    public class Properties
    {
        private readonly dynamic m_Com;

        internal Properties(object com)
        {
            m_Com = com;
        }

        public int Count => (int)m_Com.Count;

        public Property this[object Index] => new Property((object)m_Com[Index]);
    }

    public class Property
    {
        private readonly dynamic m_Com;

        internal Property(object com)
        {
            m_Com = com;
        }

        public string Name => (string)m_Com.Name;
        public object Value { get => (object)m_Com.Value; set => m_Com.Value = value; }
    }
}
