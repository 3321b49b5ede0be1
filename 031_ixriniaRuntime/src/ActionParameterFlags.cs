using System;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Action parameter flags
    /// </summary>
    [Flags]
    public enum ActionParameterFlags : uint
    {
        /// <summary>
        /// Type and field bits are chosen by masking, so String and Entry both read as zero.
        /// </summary>
        TypeMask = 0xF0,
        String = 0,
        Int = 0x10,
        Bool = 0x20,

        FieldMask = 0xF00,
        Entry = 0,
        Mle = 0x100,
        Combo = 0x200,
        
        Browse = 0x1000,
        ExpBuild = 0x2000,
        Sort = 0x4000,

        /// <summary>
        /// In and Mandatory are zero and only mark the default; test for Out or Optional instead.
        /// </summary>
        In = 0x0,
        Out = 0x1,

        Mandatory = 0x0,
        Optional = 0x8,

        Disabled = 0x10000,

        /// <summary>
        /// Older-style declarations: a parameter chosen from its constants group is a combo box,
        /// and the slot numbers Parameter1..Parameter6 are kept above the other bits.
        /// </summary>
        Constant = Combo,
        Parameter1 = 0x100000,
        Parameter2 = 0x200000,
        Parameter3 = 0x400000,
        Parameter4 = 0x800000,
        Parameter5 = 0x1000000,
        Parameter6 = 0x2000000
    }
}
