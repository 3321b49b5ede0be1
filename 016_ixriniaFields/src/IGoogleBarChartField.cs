/*
 * Configures a Google bar chart field: animation kind and duration, border, custom meta info, a
 * MaterialDesign switch, a title and a click handler string. It shares the border settings,
 * CustomMetaInfo, OnClick and Title with the pie chart contract.
 */
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IGoogleBarChartField : IChartField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        GoogleChartAnimation Animation { get; set; }
        int AnimationDuration { get; set; }
        LookColor BorderColor { get; set; }
        BorderStyle BorderStyle { get; set; }
        int BorderWidth { get; set; }
        ObjectMetaInfo CustomMetaInfo { get; set; }
        bool MaterialDesign { get; set; }
        string OnClick { get; set; }
        string Title { get; set; }
    }
}
