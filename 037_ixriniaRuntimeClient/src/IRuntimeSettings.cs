/*
 * Stores the window's position and state; WindowPosition is nullable, so it can be absent, and
 * Save persists the values.
 */
using System.Windows;

using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.RuntimeClient.Repository;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeSettings
	{
		Rect? WindowPosition { get; set; }
		WindowState WindowState { get; set; }
		void Save();
	}
}
