/*
 * Holds HTML for display in a field. Html is settable, while HtmlContent and BackColor can only be
 * read, and each scroll bar has its own ShowScroll setting.
 */
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IHtmlField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        LookColor BackColor { get; }
        string Html { get; set; }
        string HtmlContent { get; }
        ShowScroll ShowVertScrollBar { get; set; }
        ShowScroll ShowHorzScrollBar { get; set; }
    }
}
