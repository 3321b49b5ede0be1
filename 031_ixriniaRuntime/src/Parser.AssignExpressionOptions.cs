/*
 * Switch that marks a parse as producing an assignment target rather than a read.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {
        private enum AssignExpressionOptions
        {
            ENABLE_EXPRESSION_ASSIGNMENT,
            DISABLE_EXPRESSION_ASSIGNMENT
        }
    }
}
