/*
 * Lets any view model be asked to close through a single Close method.
 */
namespace ixrinia.IDE {
    public interface IRequestCloseViewModel {
        void Close();
    }
}
