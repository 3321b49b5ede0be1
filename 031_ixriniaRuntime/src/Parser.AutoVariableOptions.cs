/*
 * Chooses whether unknown variable names are created on assignment, rejected, or ignored.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {
        private enum AutoVariableOptions
        {
            ENABLE_AUTO_DEFINE_UNDEFINED_VARIABLES,
            DISABLE_AUTO_DEFINE_UNDEFINED_VARIABLES,
            IGNORE_UNDEFINED_VARIABLES
        }
    }
}
