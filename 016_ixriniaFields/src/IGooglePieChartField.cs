/*
 * Configures a Google pie chart field with a border, custom meta info, a title, a click handler
 * string and an Is3D switch. It has none of the bar chart's animation or MaterialDesign settings.
 */
using System;
using ixrinia.Fields.Interfaces;

using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IGooglePieChartField : IChartField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        LookColor BorderColor { get; set; }
        BorderStyle BorderStyle { get; set; }
        Int32 BorderWidth { get; set; }
        ObjectMetaInfo CustomMetaInfo { get; set; }
        Boolean Is3D { get; set; }
        String OnClick { get; set; }
        String Title { get; set; }
    }
}
