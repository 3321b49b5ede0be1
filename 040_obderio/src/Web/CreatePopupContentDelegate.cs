using ixrinia.ApplicationContext;
using ixrinia.Fields;

namespace obderio.Web
{
    /// <summary>
    /// A signature for creating content for a popup screen.
    /// </summary>
    /// <param name="popup">The popup screen.</param>
    /// <param name="iconfield">The field for the popup icon.</param>
    /// <param name="xOffset">The x-coordinate offset of the popup.</param>
    /// <param name="yOffset">The y-coordinate offset of the popup.</param>
    public delegate void CreatePopupContentDelegate(Screen popup, IField iconfield, int xOffset, int yOffset);
}
