/*
 * Parameterless delegate signaling that the end of a row was reached.
 */
namespace ixrinia.Communications
{
    public delegate void EndOfRowHandler();
}
