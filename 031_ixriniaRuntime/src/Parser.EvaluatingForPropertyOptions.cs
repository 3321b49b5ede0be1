/*
 * Switch that lets undefined variables yield empty or error values instead of failing.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {
        private enum EvaluatingForPropertyOptions
        {
            ENABLE_EVALUATION_FOR_PROPERTY,
            DISABLE_EVALUATION_FOR_PROPERTY
        }
    }
}
