/*
 * Event data holding screen overrides, a view mode and optional host screen data, which is null
 * when omitted.
 */
using System;
using ixrinia.Communications;
using ixrinia.Repository;

namespace ixrinia.RuntimeClient
{
	public class ShowScreenEventArgs : EventArgs
	{
		public HostScreenData HostScreenData { get; }

		public ScreenID[] Overrides { get; }

		public FormViewMode Mode { get; }

		public ShowScreenEventArgs(ScreenID[] overrides, FormViewMode mode, HostScreenData hostScreenData = null)
		{
			HostScreenData = hostScreenData;
			Overrides = overrides;
			Mode = mode;
		}
	}
}
