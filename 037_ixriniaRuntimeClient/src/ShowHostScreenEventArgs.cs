#nullable enable

using System;
using ixrinia.Communications;
using ixrinia.Repository;

namespace ixrinia.RuntimeClient
{
    public class ShowHostScreenEventArgs : EventArgs
    {
        // We depend on the fact that this is ready to go "as-is" in all the places
        // this could be gotten/handled!
        public HostScreenData HostScreenData { get; }

        public ScreenID[] Overrides { get; }

        public FormViewMode Mode { get; }
        
        /// <summary>
        /// Arguments are stored as passed, with no null checks; the overrides array is shared with
        /// the caller, not copied.
        /// </summary>
        public ShowHostScreenEventArgs(HostScreenData hostScreenData, ScreenID[] overrides, FormViewMode mode)
        {
            HostScreenData = hostScreenData;
            Overrides      = overrides;
            Mode           = mode;
        }
    }
}
