/*
 * Sense codes held as uint, because several values, such as 0x87020000, exceed int.MaxValue and
 * would not fit an int enum. Proper is the only zero member, and every other value is distinct, so
 * each listed code maps back to a single name.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks.Dataflow;
using ixrinia.ResourceStrings;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public enum SenseErrorCode : uint
    {
        Proper = 0,
        InvalidCommand = 0x01010310,
        ParameterError = 0x05010310,
        MajorLenError = 0x10010510,
        WSFClassType = 0x11010510,
        WSFParm = 0x12010510,
        PrematureDSTerm = 0x21010510,
        InvalidRowCol = 0x22010510,
        RepeatAddressOverflow = 0x23010510,
        InvalidStartFieldLength = 0x25010510,
        InvalidStartFieldAddress = 0x26010510,
        FieldPastDisplayEnd = 0x28010510,
        FieldFormatTableOverflow = 0x29010510,
        WritePastDisplayEnd = 0x2A010510,
        InvalidStartOfHeaderLength = 0x2B010510,
        RollError = 0x2C010510,
        InvalidStartFieldAttribute = 0x30010510,
        ResequencingError = 0x03010000,
        InvalidSelfCheckFieldLength = 0x87020000,
        InvalidSelfCheckFCW = 0x88020000
    }
}
