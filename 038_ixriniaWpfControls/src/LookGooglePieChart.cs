/*
 * Renders a pie chart in an embedded Chromium browser by building an HTML page around a local
 * GooglePieChart.js plugin and loading it with LoadHtml. All seven dependency properties share
 * OnChartPropertyChanged, which regenerates the page once a DataContext is present. SetBrowserHtml
 * also waits until the control is loaded and the browser is initialized. The page includes the
 * Charts loader, the ScriptHelper scripts and two local scripts, then calls newlookGooglePieChart
 * with options filled from the properties. DataTable is inserted as a raw JSON literal, while the
 * title and axis names are escaped into quoted strings.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_Browser", Type = typeof(CefSharp.Wpf.ChromiumWebBrowser))]
    public class LookGooglePieChart : LookCefBrowser
    {
        /// <summary>
        /// ChartHeight and ChartWidth are written as pixel sizes in the chart div's inline style
        /// using the invariant culture, so 320.5 becomes 320.5px; the default 0 gives 0px.
        /// </summary>
        public static readonly DependencyProperty ChartHeightProperty = DependencyProperty.Register("ChartHeight", typeof(double), typeof(LookGooglePieChart), new PropertyMetadata(0.0, OnChartPropertyChanged));
        public static readonly DependencyProperty ChartWidthProperty = DependencyProperty.Register("ChartWidth", typeof(double), typeof(LookGooglePieChart), new PropertyMetadata(0.0, OnChartPropertyChanged));
        /// <summary>
        /// DataAxis and DomainAxis are passed as escaped string options.
        /// </summary>
        public static readonly DependencyProperty DataAxisProperty = DependencyProperty.Register("DataAxis", typeof(string), typeof(LookGooglePieChart), new PropertyMetadata("", OnChartPropertyChanged));
        /// <summary>
        /// JSON text placed unquoted as jsonDataSource; a null or empty value becomes {}.
        /// </summary>
        public static readonly DependencyProperty DataTableProperty = DependencyProperty.Register("DataTable", typeof(string), typeof(LookGooglePieChart), new PropertyMetadata("", OnChartPropertyChanged));
        public static readonly DependencyProperty DomainAxisProperty = DependencyProperty.Register("DomainAxis", typeof(string), typeof(LookGooglePieChart), new PropertyMetadata("", OnChartPropertyChanged));
        public static readonly DependencyProperty Is3DProperty = DependencyProperty.Register("Is3D", typeof(bool), typeof(LookGooglePieChart), new PropertyMetadata(false, OnChartPropertyChanged));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LookGooglePieChart), new PropertyMetadata("", OnChartPropertyChanged));

        /// <summary>
        /// File URIs for the two local chart scripts, built once per instance from the application
        /// base path.
        /// </summary>
        private readonly string m_GoogleLoaderJsPath = (new Uri(Path.Combine(AppPathResolver.BasePath, "Scripts\\GoogleChartLoader.js"))).AbsoluteUri;
        private readonly string m_GooglePieChartJsPath = (new Uri(Path.Combine(AppPathResolver.BasePath, "Scripts\\Session\\Controls\\GooglePieChart.js"))).AbsoluteUri;

        # region Public Properties 

        public double ChartHeight
        {
            get { return (double)GetValue(ChartHeightProperty); }
            set { SetValue(ChartHeightProperty, value); }
        }

        public double ChartWidth
        {
            get { return (double)GetValue(ChartWidthProperty); }
            set { SetValue(ChartWidthProperty, value); }
        }

        public string DataAxis
        {
            get { return (string)GetValue(DataAxisProperty); }
            set { SetValue(DataAxisProperty, value); }
        }

        public string DataTable
        {
            get { return (string)GetValue(DataTableProperty); }
            set { SetValue(DataTableProperty, value); }
        }

        public string DomainAxis
        {
            get { return (string)GetValue(DomainAxisProperty); }
            set { SetValue(DomainAxisProperty, value); }
        }

        public bool Is3D
        {
            get { return (bool)GetValue(Is3DProperty); }
            set { SetValue(Is3DProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        # endregion

        #region Private Methods

        /// <summary>
        /// Shared change callback for every chart property; it rebuilds the page only when the
        /// sender is this type and has a DataContext.
        /// </summary>
        private static void OnChartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var c = sender as LookGooglePieChart;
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

        static LookGooglePieChart()
        {
        }

        public LookGooglePieChart()
        {
            this.DefaultStyleKey = typeof(LookGooglePieChart);
        }

        /// <summary>
        /// Rebuilds the whole page from the current property values. It returns without doing
        /// anything until the control is loaded and the browser is initialized.
        /// </summary>
        protected override void SetBrowserHtml()
        {

            if (!IsLoaded)
                return;

            if (Browser == null || !Browser.IsBrowserInitialized)
                return;

            // Page template in which the bracketed tokens are replaced below. The chart div takes
            // its size from ChartWidth and ChartHeight through its inline style.
            var builder = new System.Text.StringBuilder("<!DOCTYPE html>\n" +
      "<html>\n" +
      "<head>\n" +
      "  <meta name=\"viewport\" content=\"initial-scale=1.0, user-scalable=no\" />\n" +
      "  <meta charset=\"utf-8\">" +
      "  <style>\n" +
      "    html, body, #chart_div {\n" +
      "      height: 100%;\n" +
      "      margin: 0;\n" +
      "      padding: 0;\n" +
      "      overflow: hidden;" +
      "    }\n" +
      "  </style>\n"
  + ScriptHelper.IncludeScriptTags("https://www.gstatic.com/charts/loader.js", ScriptHelper.JQueryJsPath, ScriptHelper.JQueryNewlookJsPath, ScriptHelper.TryCatchWrapperJsPath, m_GoogleLoaderJsPath, m_GooglePieChartJsPath) +
      "  <script type=\"text/javascript\">\n" +
      "       $(document).newlookReady(function() { \n" +
      "           $('#chart_div').newlookGooglePieChart({ \n" +
      "               enabled: \"[ENABLED]\",\n" +
      "               title: \"[TITLE]\",\n" +
      "               is3D: [IS_3D],\n" +
      "               jsonDataSource: [DATA_SOURCE],\n" +
      "               domainAxis: \"[DOMAIN_AXIS]\",\n" +
      "               dataAxis: \"[DATA_AXIS]\"\n" +
      "           }); \n" +
      "       });\n" +
      "  </script>\n" +
      "  </script>\n" +
      "</head>\n" +
      "<body>\n" +
      "  <div id=\"chart_div\" style=\"width:[CHART_WIDTH]px; height:[CHART_HEIGHT]px\"></div>\n" +
      "</body>\n" +
      "</html>\n");

            // This placeholder sits inside quotes, so the script receives the string "true" or
            // "false" rather than a boolean.
            builder.Replace(@"[ENABLED]", IsEnabled ? "true" : "false");
            builder.Replace(@"[TITLE]", EncodeJsString(Title));
            builder.Replace(@"[CHART_WIDTH]", ChartWidth.ToString(CultureInfo.InvariantCulture));
            builder.Replace(@"[CHART_HEIGHT]", ChartHeight.ToString(CultureInfo.InvariantCulture));
            // bool.ToString returns True or False; lowering the text gives the JavaScript literals
            // true and false.
            builder.Replace(@"[IS_3D]", Is3D.ToString().ToLower());
            builder.Replace(@"[DATA_SOURCE]", !string.IsNullOrEmpty(DataTable) ? DataTable.Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026") : "{}");
            builder.Replace(@"[DOMAIN_AXIS]", EncodeJsString(DomainAxis));
            builder.Replace(@"[DATA_AXIS]", EncodeJsString(DataAxis));

            var str = builder.ToString();

            try
            {
                Browser.LoadHtml(str, @"file:///rendering-pie-chart");
            }
            catch (Exception ex)
            {
                DebugSingleton.Trace(LogCategory.Error, "LookGooglePieChart: " + ex.Message);
            }
        }

        # endregion

    }
}
