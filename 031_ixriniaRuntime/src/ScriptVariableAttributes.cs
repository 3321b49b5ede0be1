/*
 * Bit flags describing a script variable's state, access and storage, where each nonzero member is
 * a distinct power of two, so several combine in one value.
 */
using System;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Script variable attributes
    /// </summary>
    [Flags]
    public enum ScriptVariableAttributes : int
    {
        NoAttribute = 0,
        IsInvalid = 8,
        IsExpandable = 16,
        IsReadOnly = 2048,
        AccessPublic = 4096,
        AccessPrivate = 8192,
        AccessProtected = 16384,
        AccessFinal = 32768,
        StorageGlobal = 65536,
        StorageStatic = 131072,
        StorageField = 262144,
        StorageVirtual = 524288,
        IsConstant = 1048576,
        IsSynchronized = 2097152,
        IsVolatile = 4194304,
        HasExtendedAttributes = 8388608,
        /// <summary>
        /// IsReturnValue is bit 27, which leaves bits 24 to 26 unused.
        /// </summary>
        IsReturnValue = 134217728
    }
}
