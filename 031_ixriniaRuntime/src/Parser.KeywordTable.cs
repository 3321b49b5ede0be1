/*
 * Maps word operators to their tokens; ParseIdentifier matches them case-insensitively and only as
 * whole words.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {
        
        public static class KeywordTable
        {
            /// <summary>
            /// These are tried in this order with OrdinalIgnoreCase against the start of the
            /// remaining text. No name is a prefix of another, so the order does not change the
            /// result. The table's spelling replaces the source's, so "mod" becomes the token text
            /// "Mod".
            /// </summary>
            public static readonly OperatorDefinition[] Keywords = new OperatorDefinition[9]
            {
                new OperatorDefinition("And", ParserToken.LogicalAnd),
                new OperatorDefinition("Div", ParserToken.DivideInt),
                new OperatorDefinition("Eqv", ParserToken.LogicalEquivalence),
                new OperatorDefinition("Imp", ParserToken.LogicalImputation),
                new OperatorDefinition("Like", ParserToken.Like),
                new OperatorDefinition("Mod", ParserToken.Modulus),
                new OperatorDefinition("Not", ParserToken.LogicalNot),
                new OperatorDefinition("Or", ParserToken.LogicalOr),
                new OperatorDefinition("Xor", ParserToken.LogicalExclusiveOr)
            };
        }
    }
}
