/*
 * Renders an interactive map inside an embedded Chromium browser by generating a complete HTML
 * page as a string and loading it with LoadHtml. Every dependency property shares
 * OnMapPropertyChanged, which rebuilds and reloads the whole page when any setting changes, but
 * only once a DataContext is present. SetBrowserHtml then does nothing until the control is loaded
 * and the browser is initialized. The page includes the Maps API script, the ScriptHelper scripts
 * and a local GoogleMap.js, then calls newlookGoogleMap with an options object whose bracketed
 * placeholders are filled from the properties, with string values escaped by EncodeJsString.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Declares that the control template is expected to contain a ChromiumWebBrowser named
    /// PART_Browser.
    /// </summary>
    [TemplatePart(Name = "PART_Browser", Type = typeof(CefSharp.Wpf.ChromiumWebBrowser))]
    public class LookGoogleMap : LookCefBrowser
    {
        /// <summary>
        /// Free text passed as the address option; EncodeJsString escapes it first, so quotes or
        /// line breaks in it cannot end the double-quoted literal it is placed in.
        /// </summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string), typeof(LookGoogleMap), new PropertyMetadata(String.Empty, OnMapPropertyChanged));
        /// <summary>
        /// When non-empty, it is appended as the key query parameter of the Maps script URL exactly
        /// as given; an empty value leaves the URL without a key.
        /// </summary>
        public static readonly DependencyProperty ApiKeyProperty = DependencyProperty.Register("ApiKey", typeof(string), typeof(LookGoogleMap), new PropertyMetadata(String.Empty, OnMapPropertyChanged));
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register("IsDraggable", typeof(bool), typeof(LookGoogleMap), new PropertyMetadata(true, OnMapPropertyChanged));
        /// <summary>
        /// Latitude and Longitude are written with the invariant culture, so 48.5 is emitted as
        /// 48.5 and never as 48,5, which would split the value inside the JavaScript object
        /// literal.
        /// </summary>
        public static readonly DependencyProperty LatitudeProperty = DependencyProperty.Register("Latitude", typeof(double), typeof(LookGoogleMap), new PropertyMetadata(0.0, OnMapPropertyChanged));
        public static readonly DependencyProperty LongitudeProperty = DependencyProperty.Register("Longitude", typeof(double), typeof(LookGoogleMap), new PropertyMetadata(0.0, OnMapPropertyChanged));
        /// <summary>
        /// The enum name is uppercased into the mapType option, so Roadmap is emitted as "ROADMAP".
        /// </summary>
        public static readonly DependencyProperty MapTypeProperty = DependencyProperty.Register("MapType", typeof(GoogleMapType), typeof(LookGoogleMap), new PropertyMetadata(GoogleMapType.Roadmap, OnMapPropertyChanged));
        /// <summary>
        /// Sent as the showMarker string option; it is escaped but keeps its original letter case.
        /// </summary>
        public static readonly DependencyProperty MarkerToolTipTextProperty = DependencyProperty.Register("MarkerToolTipText", typeof(string), typeof(LookGoogleMap), new PropertyMetadata("", OnMapPropertyChanged));
        /// <summary>
        /// MaxZoomLevel and MinZoomLevel reach the script only while ShowZoom is true; otherwise
        /// both options are emitted as null.
        /// </summary>
        public static readonly DependencyProperty MaxZoomLevelProperty = DependencyProperty.Register("MaxZoomLevel", typeof(int), typeof(LookGoogleMap), new PropertyMetadata(99, OnMapPropertyChanged));
        public static readonly DependencyProperty MinZoomLevelProperty = DependencyProperty.Register("MinZoomLevel", typeof(int), typeof(LookGoogleMap), new PropertyMetadata(0, OnMapPropertyChanged));
        public static readonly DependencyProperty ShowMapTypeProperty = DependencyProperty.Register("ShowMapType", typeof(bool), typeof(LookGoogleMap), new PropertyMetadata(true, OnMapPropertyChanged));
        public static readonly DependencyProperty ShowPanProperty = DependencyProperty.Register("ShowPan", typeof(bool), typeof(LookGoogleMap), new PropertyMetadata(false, OnMapPropertyChanged));
        public static readonly DependencyProperty ShowScaleProperty = DependencyProperty.Register("ShowScale", typeof(bool), typeof(LookGoogleMap), new PropertyMetadata(false, OnMapPropertyChanged));
        public static readonly DependencyProperty ShowStreetViewProperty = DependencyProperty.Register("ShowStreetView", typeof(bool), typeof(LookGoogleMap), new PropertyMetadata(true, OnMapPropertyChanged));
        public static readonly DependencyProperty ShowZoomProperty = DependencyProperty.Register("ShowZoom", typeof(bool), typeof(LookGoogleMap), new PropertyMetadata(true, OnMapPropertyChanged));
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(int), typeof(LookGoogleMap), new PropertyMetadata(10, OnMapPropertyChanged));

        private readonly string m_GoogleMapJsPath = (new Uri(Path.Combine(AppPathResolver.BasePath, "Scripts\\Session\\Controls\\GoogleMap.js"))).AbsoluteUri;

        # region Public Properties 

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public string ApiKey
        {
            get { return (string)GetValue(ApiKeyProperty); }
            set { SetValue(ApiKeyProperty, value); }
        }

        public bool IsDraggable
        {
            get { return (bool)GetValue(IsDraggableProperty); }
            set { SetValue(IsDraggableProperty, value); }
        }

        public double Latitude
        {
            get { return (double)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        public double Longitude
        {
            get { return (double)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        public GoogleMapType MapType
        {
            get { return (GoogleMapType)GetValue(MapTypeProperty); }
            set { SetValue(MapTypeProperty, value); }
        }

        public string MarkerToolTipText
        {
            get { return (string)GetValue(MarkerToolTipTextProperty); }
            set { SetValue(MarkerToolTipTextProperty, value); }
        }

        public int MaxZoomLevel
        {
            get { return (int)GetValue(MaxZoomLevelProperty); }
            set { SetValue(MaxZoomLevelProperty, value); }
        }

        public int MinZoomLevel
        {
            get { return (int)GetValue(MinZoomLevelProperty); }
            set { SetValue(MinZoomLevelProperty, value); }
        }

        public bool ShowMapType
        {
            get { return (bool)GetValue(ShowMapTypeProperty); }
            set { SetValue(ShowMapTypeProperty, value); }
        }

        public bool ShowPan
        {
            get { return (bool)GetValue(ShowPanProperty); }
            set { SetValue(ShowPanProperty, value); }
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set { SetValue(ShowScaleProperty, value); }
        }

        public bool ShowStreetView
        {
            get { return (bool)GetValue(ShowStreetViewProperty); }
            set { SetValue(ShowStreetViewProperty, value); }
        }

        public bool ShowZoom
        {
            get { return (bool)GetValue(ShowZoomProperty); }
            set { SetValue(ShowZoomProperty, value); }
        }

        public int ZoomLevel
        {
            get { return (int)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        # endregion

        #region Private Methods

        /// <summary>
        /// Shared change callback for every map property. The as-cast gives null for any other
        /// sender type, and the null-conditional check then skips the rebuild, as it does while
        /// DataContext is null.
        /// </summary>
        private static void OnMapPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var c = sender as LookGoogleMap;
            if (c?.DataContext != null)
                c.SetBrowserHtml();
        }

        private static string EncodeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\'': sb.Append("\\'"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        // Escaping < and > keeps text such as </script> from closing the
                        // surrounding script element; U+2028 and U+2029 are line terminators in
                        // older JavaScript string literals.
                        if (ch < 0x20 || ch == '<' || ch == '>' || ch == '&' || ch == '\u2028' || ch == '\u2029')
                            sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)ch);
                        else
                            sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        # endregion

        #region Internal Methods

        static LookGoogleMap()
        {
        }

        public LookGoogleMap()
        {
            // Makes WPF apply the style keyed by this type, which provides the template with the
            // browser part, instead of the base class style.
            this.DefaultStyleKey = typeof(LookGoogleMap);
        }

        /// <summary>
        /// Rebuilds the page from the current property values on each call rather than updating an
        /// existing map. A call made before the control is loaded or before the browser is
        /// initialized returns without changing anything.
        /// </summary>
        protected override void SetBrowserHtml()
        {

            if (!IsLoaded)
                return;

            if (Browser == null || !Browser.IsBrowserInitialized)
                return;

            // Empties the collected console messages before the new page loads; nothing happens
            // when ConsoleMessages is null.
            ConsoleMessages?.Clear();

            // The callback parameter names initMap, so the page defines window.initMap as an empty
            // function before the Maps script loads; the map itself is created later in the
            // newlookReady handler.
            String googleUrl = @"http://maps.google.com/maps/api/js?v=3.31&callback=initMap";

            if (!String.IsNullOrEmpty(ApiKey))
                googleUrl += "&key=" + ApiKey;

            // Page template with a full-size map-canvas div and no margins or scrollbars. The
            // include tags come before the inline block because that block uses $ and the
            // newlookGoogleMap plugin. Placeholders wrapped in quotes receive escaped strings, and
            // the unquoted ones must become valid JavaScript numbers, booleans or null.
            var builder = new System.Text.StringBuilder("<!DOCTYPE html>\n" +
      "<html>\n" +
      "<head>\n" +
      "  <meta name=\"viewport\" content=\"initial-scale=1.0, user-scalable=no\" />\n" +
      "  <meta charset=\"utf-8\">" +
      "  <style>\n" +
      "    html, body, #map-canvas {\n" +
      "      height: 100%;\n" +
      "      margin: 0;\n" +
      "      padding: 0;\n" +
      "      overflow: hidden;" +
      "    }\n" +
      "  </style>\n" +
      "  <script type=\"text/javascript\">\n" +
      "    window.initMap = function() { };\n" +
      "  </script >\n"
  + ScriptHelper.IncludeScriptTags(googleUrl, ScriptHelper.JQueryJsPath, ScriptHelper.JQueryNewlookJsPath, ScriptHelper.TryCatchWrapperJsPath, m_GoogleMapJsPath) +
      "  <script type=\"text/javascript\">\n" +
      "       $(document).newlookReady(function() { \n" +
      "           $('#map-canvas').newlookGoogleMap({ \n" +
      "               enabled: true,\n" +
      "               mapType: \"[MapType]\",\n" +
      "               latitude: [Latitude],\n" +
      "               longitude: [Longitude],\n" +
      "               zoomLevel: [ZoomLevel],\n" +
      "               minZoomLevel: [MinZoomLevel],\n" +
      "               maxZoomLevel: [MaxZoomLevel],\n" +
      "               draggable: [Draggable],\n" +
      "               showMapTypeControl: [ShowMapTypeControl],\n" +
      "               showPanControl: [ShowPanControl],\n" +
      "               showScaleControl: [ShowScaleControl],\n" +
      "               showStreetViewControl: [ShowStreetViewControl],\n" +
      "               showZoomControl: [ShowZoomControl],\n" +
      "               showMarker: \"[ShowMarker]\",\n" +
      "               address: \"[Address]\"\n" +
      "           }); \n" +
      "       });\n" +
      "  </script>\n" +
      "</head>\n" +
      "<body>\n" +
      "  <div id=\"map-canvas\"></div>\n" +
      "</body>\n" +
      "</html>\n");

            builder.Replace(@"[Address]", EncodeJsString(Address));
            builder.Replace(@"[MapType]", MapType.ToString().ToUpper());
            builder.Replace(@"[Latitude]", Latitude.ToString(CultureInfo.InvariantCulture));
            builder.Replace(@"[Longitude]", Longitude.ToString(CultureInfo.InvariantCulture));
            // Tokens are matched together with their brackets, so replacing [ZoomLevel] leaves
            // [MinZoomLevel] and [MaxZoomLevel] untouched for the next two calls.
            builder.Replace(@"[ZoomLevel]", ZoomLevel.ToString());
            // Example: with ShowZoom false and MinZoomLevel 3, the option is emitted as
            // minZoomLevel: null.
            builder.Replace(@"[MinZoomLevel]", ShowZoom ? MinZoomLevel.ToString() : @"null");
            builder.Replace(@"[MaxZoomLevel]", ShowZoom ? MaxZoomLevel.ToString() : @"null");
            // bool.ToString returns True or False; lowering the text turns it into the JavaScript
            // literals true and false.
            builder.Replace(@"[Draggable]", IsDraggable.ToString().ToLower());
            builder.Replace(@"[ShowMapTypeControl]", ShowMapType.ToString().ToLower());
            builder.Replace(@"[ShowPanControl]", ShowPan.ToString().ToLower());
            builder.Replace(@"[ShowScaleControl]", ShowScale.ToString().ToLower());
            builder.Replace(@"[ShowStreetViewControl]", ShowStreetView.ToString().ToLower());
            builder.Replace(@"[ShowZoomControl]", ShowZoom.ToString().ToLower());
            builder.Replace(@"[ShowMarker]", EncodeJsString(MarkerToolTipText)); // Markder text must not be converted to lower!

            var str = builder.ToString();

            try
            {
                Browser.LoadHtml(str, @"file:///rendering-map");
            }
            catch (Exception ex)
            {
                DebugSingleton.Trace(LogCategory.Error, "LookGoogleMap: " + ex.Message);
            }
        }

        # endregion

    }
}
