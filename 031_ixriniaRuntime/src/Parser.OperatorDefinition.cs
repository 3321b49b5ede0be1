/*
 * Pairs an operator's or keyword's source text with the token it produces; instances fill the
 * operator and keyword tables.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {
        public struct OperatorDefinition
        {
            public string Name { get; }
            public ParserToken Token { get; }

            public OperatorDefinition(string name, ParserToken token)
            {
                Name = name;
                Token = token;
            }
        }
    }
}
