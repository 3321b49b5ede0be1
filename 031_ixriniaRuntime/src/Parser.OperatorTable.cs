/*
 * Lists the symbol operators and punctuation that ParseOperator tries in order, taking the first
 * whose text begins the remaining expression.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {
        private static class OperatorTable
        {
            /// <summary>
            /// Order matters: the two-character "&lt;&gt;", "&lt;=" and "&gt;=" come before "&lt;",
            /// "&gt;" and "=", so "&lt;=" is never split into "&lt;" then "=". "&amp;" here is
            /// concatenation, but ParseToken tries numbers first, so "&amp;H10" and "&amp;O7" are
            /// read as numbers.
            /// </summary>
            public static readonly OperatorDefinition[] Operators = new OperatorDefinition[17]
            {
                new OperatorDefinition("+", ParserToken.Plus),
                new OperatorDefinition("-", ParserToken.Minus),
                new OperatorDefinition("*", ParserToken.Multiply),
                new OperatorDefinition("/", ParserToken.Divide),
                new OperatorDefinition("\\", ParserToken.DivideInt),
                new OperatorDefinition("^", ParserToken.Exponent),
                new OperatorDefinition("&", ParserToken.Concatenate),
                new OperatorDefinition("(", ParserToken.LeftParenthesis),
                new OperatorDefinition(")", ParserToken.RightParenthesis),
                new OperatorDefinition(".", ParserToken.Period),
                new OperatorDefinition(",", ParserToken.Comma),
                new OperatorDefinition("<>", ParserToken.NotEquals),
                new OperatorDefinition("<=", ParserToken.LessThanOrEquals),
                new OperatorDefinition(">=", ParserToken.GreaterThanOrEquals),
                new OperatorDefinition("<", ParserToken.LessThan),
                new OperatorDefinition(">", ParserToken.GreaterThan),
                new OperatorDefinition("=", ParserToken.LogicalEquals)
            };
        }
    }
}
