using System.Diagnostics;

namespace ixrinia.Runtime
{
    [DebuggerDisplay("Parameter(Name: {Name})")]
    public struct Parameter
    {
        /// <summary>
        /// Splits one type word: the low 12 bits are the type, and 0x1000 and 0x2000 flag optional
        /// and repeating. For example, 0x1003 gives Type 3, IsOptional true, IsRepeating false.
        /// </summary>
        public Parameter(int type, string name)
        {
            Type = type & PRMMASK;
            IsOptional = (OPT & type) != 0;
            IsRepeating = (REP & type) != 0;
            Name = name;
        }

        public int Type { get; }

        public bool IsOptional { get; }

        public bool IsRepeating { get; }

        public string Name { get; }

        public const int PRMMASK = 0x0FFF; /* type bit mask */
        public const int OPT = 0x1000; /* marked with a keyword optional - gets end pos */
        public const int REP = 0x2000; /* can take repeat param sets - succeeds or can pass 0 params */
    }
}
