/*
 * Identifies a breakpoint by runnable name, line number, offset and length within that line, and
 * whether it is temporary. Two breakpoints are equal only when all five values agree.
 */
namespace ixrinia.Runtime
{
    public class BreakPoint
    {
        /// <summary>
        /// In this line-only form, offset and length are zero, so it equals only breakpoints whose
        /// offset and length are also zero.
        /// </summary>
        public BreakPoint(string runnableName, int lineNumber, bool temporary = false)
        {
            RunnableName = runnableName;
            LineNumber = lineNumber;
            LineOffset = 0;
            LineLength = 0;
            Temporary = temporary;
        }


        public BreakPoint(string runnableName, int lineNumber, int lineOffset, int lineLength, bool temporary = false)
        {
            RunnableName = runnableName;
            LineNumber = lineNumber;
            LineOffset = lineOffset;
            LineLength = lineLength;
            Temporary = temporary;
        }

        public string RunnableName { get; }
        public int LineNumber { get; }
        public int LineOffset { get; }
        public int LineLength { get; }
        public bool Temporary { get; }

        public override bool Equals(object other)
        {
            if (!(other is BreakPoint)) return false;
            BreakPoint obj = (BreakPoint) other;
            // The name comparison is ordinal and case-sensitive, so "Main" and "main" give
            // different breakpoints.
            return string.CompareOrdinal(RunnableName, obj.RunnableName) == 0 && LineNumber == obj.LineNumber && LineOffset.Equals(obj.LineOffset) && LineLength.Equals(obj.LineLength) && Temporary == obj.Temporary;
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0. XOR of all five parts gives equal hashes to breakpoints
            // that Equals treats as equal.
            return (RunnableName?.GetHashCode() ?? 0) ^ LineNumber.GetHashCode() ^ LineOffset.GetHashCode() ^ LineLength.GetHashCode() ^ Temporary.GetHashCode();
        }
    }
}
