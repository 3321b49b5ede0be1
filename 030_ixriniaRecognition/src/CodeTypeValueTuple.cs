/*
 * Bundles two public 16-bit fields with a Value that only the constructor sets and only read-only
 * properties expose.
 */
namespace ixrinia.Recognition
{
    using System;
    using ixrinia.Objects;

    public struct CodeTypeValueTuple
    {
        public CodeTypeValueTuple(UInt16 _prop, UInt16 _type, Value value)
        {
            this.prop = _prop;
            this.type = _type;
            this.m_Value = value; ;
        }

        public UInt16 prop;
        public UInt16 type;
        private Value m_Value;

        public Value Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Reads the same field as Value, so both properties return identical results.
        /// </summary>
        public Value ValueStruct
        {
            get { return m_Value; }
        }
    }
}
