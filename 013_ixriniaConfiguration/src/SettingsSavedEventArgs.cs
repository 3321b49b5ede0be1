/*
 * Event arguments type that adds no data to EventArgs itself.
 */
using System;

namespace ixrinia.Configuration
{
    public class SettingsSavedEventArgs : EventArgs
    { }
}
