/*
 * Creation modes, where CREATE_FROM_NAME aliases CREATE_FROM_ACTION_NAME, both zero.
 */
namespace ixrinia.Runtime
{
    public enum InitType
    {
        CREATE_FROM_ACTION_NAME = 0,
        CREATE_FROM_BUFFER = 1,
        CREATE_FROM_NAME = CREATE_FROM_ACTION_NAME
    }
}
