/*
 * Switch for replacing an object reference with its default property's value.
 */
namespace ixrinia.Runtime
{
    public partial class Parser
    {

        private enum EvaluateDefaultProperties
        {
            ENABLE_DEFAULT_PROPERTIES,
            DISABLE_DEFAULT_PROPERTIES
        }
    }
}
