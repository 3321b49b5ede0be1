/*
 * Extends runtime settings with a zoom level given as a percentage.
 */
using ixrinia.Objects.Settings;
using ixrinia.RuntimeClient;

namespace ixrinia.SmartFrame
{
    public interface ISmartFrameRuntimeSettings : IRuntimeSettings
    {
        int ZoomPercent { get; set; }
    }
}
