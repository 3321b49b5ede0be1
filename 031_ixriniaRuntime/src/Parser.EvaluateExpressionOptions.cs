/*
 * Switch between computing values and only checking and respacing the syntax.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {

        private enum EvaluateExpressionOptions
        {
            ENABLE_EXPRESSION_EVALUATION,
            DISABLE_EXPRESSION_EVALUATION
        }
    }
}
