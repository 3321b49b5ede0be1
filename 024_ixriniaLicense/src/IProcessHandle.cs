/*
 * Window handle abstraction InvalidLicenseDetails.Build uses to find an edit child and message it.
 */
#nullable enable

namespace ixrinia.License
{
    /// <summary>
    /// Process handle
    /// </summary>
    public interface IProcessHandle
    {
        IProcessHandle? FindByWindowClass(string windowClass);

        uint SendMessage(uint msg, uint wParam, uint lParam);
    }
}
