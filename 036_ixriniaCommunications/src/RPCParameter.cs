/*
 * Describes remote-call parameters. RPCParameterDefinition holds a name, type, length, usage and
 * fixed-length flag, which only its constructors can set. RPCParameter wraps one definition and
 * adds per-call state. Usage and length are read from the definition until the parameter's own
 * value is assigned, after which that value wins; name and type always come from the definition.
 */
using System;
using ixrinia.Objects;

namespace ixrinia.Communications
{
    public class RPCParameterDefinition
    {
        public const int PRM_INPUT = 1;
        public const int PRM_OUTPUT = 2;
        /// <summary>
        /// 3 equals the bitwise OR of PRM_INPUT and PRM_OUTPUT.
        /// </summary>
        public const int PRM_INOUT = 3;

        /// <summary>
        /// Leaves Name null and ParamFixedLen false.
        /// </summary>
        public RPCParameterDefinition() { this.ParmType = 0; this.ParmUsage = 0; this.ParmLen = 0; }
        public RPCParameterDefinition(string name) : this() { this.Name = name; }
        public RPCParameterDefinition(string name, int parmType, int parmLen, ushort parmUsage, bool paramFixedLen)
        {
            this.Name = name;
            this.ParmType = parmType;
            this.ParmLen = parmLen;
            this.ParmUsage = parmUsage;
            this.ParamFixedLen = paramFixedLen;
        }

        public string Name { get; private set; }
        public int ParmType { get; private set; }
        public ushort ParmUsage { get; private set; }
        public int ParmLen { get; private set; }
        public bool ParamFixedLen { get; private set; }
    }


    public class RPCParameter
    {
        public const int PRM_INPUT = 1;
        public const int PRM_OUTPUT = 2;
        public const int PRM_INOUT = 3;

        /// <summary>
        /// Null until ParmUsage is set, and once set there is no way back to the definition's
        /// value. Example: a definition usage of 1 reads as 1, and after ParmUsage = 3 it reads as
        /// 3.
        /// </summary>
        private ushort? m_Usage;
        public int InclLen;
        private int? m_ParamLen;
        public byte[] ParmVal;
        public Value Val;

        public RPCParameter() : this(new RPCParameterDefinition()) { }
        public RPCParameter(RPCParameterDefinition definition)
        {
            this.Definition = definition;

            this.ParmVal = null;
            this.InclLen = 0;

            // Only fixed-length definitions get a Val up front, as a character value; otherwise
            // Val stays null.
            if (this.Definition.ParamFixedLen)
                Val = new Value(Objects.ValueType.eChar);
        }

        public RPCParameterDefinition Definition { get; }

        public string Name => this.Definition.Name;
        public ushort Code { get; set; }
        public int ParmType => this.Definition.ParmType;
        public ushort ParmUsage
        { 
            get => (m_Usage.HasValue ? m_Usage.Value : this.Definition.ParmUsage ); 
            set => m_Usage = value;
        }

        public int ParmLen
        {
            get => (m_ParamLen.HasValue ? m_ParamLen.Value : this.Definition.ParmLen);
            set => m_ParamLen = value;
        }
    }
}
