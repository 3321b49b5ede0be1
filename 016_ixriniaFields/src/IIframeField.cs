/*
 * Shows a page given by a settable URL; its BackColor can only be read.
 */
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IIframeField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        LookColor BackColor { get; }
        string URL { get; set; }
    }
}
