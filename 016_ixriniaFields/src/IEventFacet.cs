using System;

namespace ixrinia.Fields
{
    /// <summary>
    /// The script names a field runs on focus changes, double clicks and drop-downs.
    /// </summary>
    public interface IEventFacet
    {
        String OnDblClick { get; set; }
        String OnDropDown { get; set; }
        String OnGotFocus { get; set; }
        String OnLostFocus { get; set; }
    }
}
