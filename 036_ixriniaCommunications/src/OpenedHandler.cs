/*
 * Declares a callback that receives a file name.
 */
namespace ixrinia.Communications
{
    public delegate void OpenedHandler(string filename);
}
