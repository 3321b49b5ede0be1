/*
 * Event data for showing a host screen: its data, screen IDs given as overrides, and the view mode
 * to open it in.
 */
using ixrinia.Communications;
using System;

namespace ixrinia.RuntimeClient.Interfaces
{
    public class ShowHostScreenEventArgs : EventArgs
    {
        public HostScreenData HostScreenData { get; private set; }

        /// <summary>
        /// Stores the caller's array reference as given, with no copy or null check, so later
        /// changes to that array show here.
        /// </summary>
        public ixrinia.Repository.ScreenID[] Overrides { get; private set; }

        public FormViewMode Mode { get; private set; }

        public ShowHostScreenEventArgs(HostScreenData hostScreenData, ixrinia.Repository.ScreenID[] overrides, FormViewMode mode)
            : base()
        {
            HostScreenData = hostScreenData;
            Overrides = overrides;
            Mode = mode;
        }
    }
}
