// Stand-in for CefSharp.Wpf.CefSettings (CefSharp.Wpf package, not served here): the settings of
// the WPF browser.
namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }
}
