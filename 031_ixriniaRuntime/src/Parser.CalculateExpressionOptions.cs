/*
 * Result of CalculateExpression: the value, plus the offset where parsing stopped, or -1 at the
 * end.
 */
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    public partial class Parser
    {
        public struct CalculateExpressionResult
        {
            public Value Value { get; set; }
            public int EndPosition { get; set; }
        }
    }
}
