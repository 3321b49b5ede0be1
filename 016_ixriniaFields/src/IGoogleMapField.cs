/*
 * Configures a Google Maps field. The address is set through its parts (four street lines, city,
 * state, zip code and country), while Address, Latitude, Longitude and ApiKey are read-only. The
 * other members cover the map type, marker tooltip, a Draggable flag, zoom levels and which map
 * controls are shown.
 */
using System;

using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IGoogleMapField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        String ApiKey { get; }
        String Address { get; }
        LookColor BorderColor { get; set; }
        BorderStyle BorderStyle { get; set; }
        Int32 BorderWidth { get; set; }
        String City { get; set; }
        String Country { get; set; }
        ObjectMetaInfo CustomMetaInfo { get; set; }
        Boolean Draggable { get; set; }
        Double Latitude { get; }
        Double Longitude { get; }
        GoogleMapType MapType { get; set; }
        String MarkerToolTipText { get; set; }
        /// <summary>
        /// ZoomLevel, MinZoomLevel and MaxZoomLevel are three independent settable Int32 values;
        /// nothing in this interface ties them together.
        /// </summary>
        Int32 MaxZoomLevel { get; set; }
        Int32 MinZoomLevel { get; set; }
        String OnClick { get; set; }
        String OnZoom { get; set; }
        Boolean ShowMapType { get; set; }
        Boolean ShowPan { get; set; }
        Boolean ShowScale { get; set; }
        Boolean ShowStreetView { get; set; }
        Boolean ShowZoom { get; set; }
        String State { get; set; }
        String Street1 { get; set; }
        String Street2 { get; set; }
        String Street3 { get; set; }
        String Street4 { get; set; }
        String ZipCode { get; set; }
        Int32 ZoomLevel { get; set; }
    }
}
