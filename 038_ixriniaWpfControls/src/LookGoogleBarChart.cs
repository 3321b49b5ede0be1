using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Look Control: Lookfield that displays a bar graph. This uses the Google Charts
    /// API to display the graph.
    /// </summary>
    /// <remarks>
    /// Runs under a CefSharp.Wpf.ChromiumWebBrowser object. 
    /// </remarks>
    [TemplatePartAttribute(Name = "PART_Browser", Type = typeof(ChromiumWebBrowser))]
    public class LookGoogleBarChart : LookCefBrowser
    {
        #region Private Fields
        private readonly string m_GoogleLoaderJsPath =
            new Uri(Path.Combine(AppPathResolver.BasePath, @"Scripts\GoogleChartLoader.js")).AbsoluteUri;

        private readonly string m_GoogleBarChartJsPath =
            new Uri(Path.Combine(AppPathResolver.BasePath, @"Scripts\Session\Controls\GoogleBarChart.js")).AbsoluteUri;

				/// <summary>
				/// The bracketed placeholders are filled in SetBrowserHtml. Quoted ones receive
				/// JS-escaped text; ANIMATIONDURATION and DATA_SOURCE are inserted unquoted as a
				/// number and a JSON literal.
				/// </summary>
				private readonly string m_ClassicBarChartCall = @"$('#chart_div').newlookGoogleBarChart({ 
               enabled: ""[enabled]"",
               title: ""[TITLE]"",
               animation: ""[ANIMATION]"",
               animationDuration: [ANIMATIONDURATION],
               jsonDataSource: [DATA_SOURCE],
               domainAxis: ""[DOMAIN_AXIS]"",
               dataAxis: ""[DATA_AXIS]""
}); 
";

				/// <summary>
				/// The Material call has no animation options, so ChartAnimation and
				/// ChartAnimationDuration have no effect when MaterialDesign is true.
				/// </summary>
				private readonly string m_MaterialBarChartCall = @"$('#chart_div').newlookGoogleMaterialBarChart({ 
               enabled: ""[enabled]"",
               title: ""[TITLE]"",
               jsonDataSource: [DATA_SOURCE],
               domainAxis: ""[DOMAIN_AXIS]"",
               dataAxis: ""[DATA_AXIS]""
}); 
";
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty MaterialDesignProperty = DependencyProperty.Register(
            "MaterialDesign", typeof(bool), typeof(LookGoogleBarChart),
            new PropertyMetadata(false, OnChartPropertyChanged));

		#endregion

		#region Dependency Properties

        public static readonly DependencyProperty ChartAnimationProperty = DependencyProperty.Register(
            "ChartAnimation", typeof(GoogleChartAnimation), typeof(LookGoogleBarChart),
            new PropertyMetadata(GoogleChartAnimation.None, OnChartPropertyChanged));

		public static readonly DependencyProperty ChartAnimationDurationProperty = DependencyProperty.Register(
					"ChartAnimationDuration", typeof(int), typeof(LookGoogleBarChart),
					new PropertyMetadata(0, OnChartPropertyChanged));
 
		public static readonly DependencyProperty ChartHeightProperty = DependencyProperty.Register(
            "ChartHeight", typeof (double), typeof (LookGoogleBarChart),
            new PropertyMetadata(0.0, OnChartPropertyChanged));

        public static readonly DependencyProperty ChartWidthProperty = DependencyProperty.Register(
            "ChartWidth", typeof (double), typeof (LookGoogleBarChart),
            new PropertyMetadata(0.0, OnChartPropertyChanged));

        public static readonly DependencyProperty DataAxisProperty = DependencyProperty.Register(
            "DataAxis", typeof (string), typeof (LookGoogleBarChart), new PropertyMetadata("", OnChartPropertyChanged));

        public static readonly DependencyProperty DataTableProperty = DependencyProperty.Register(
            "DataTable", typeof (string), typeof (LookGoogleBarChart),
            new PropertyMetadata("", OnChartPropertyChanged));

        public static readonly DependencyProperty DomainAxisProperty = DependencyProperty.Register(
            "DomainAxis", typeof (string), typeof (LookGoogleBarChart),
            new PropertyMetadata("", OnChartPropertyChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof (string), typeof (LookGoogleBarChart), new PropertyMetadata("", OnChartPropertyChanged));
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the chart uses Material Design.
        /// </summary>
        /// <value><c>true</c> if the chart should use Material design; otherwise,
        /// <c>false</c> to use the classic Google charts.</value>
        public bool MaterialDesign
        {
            get { return (bool)GetValue(MaterialDesignProperty); }
            set { SetValue(MaterialDesignProperty, value); }
        }

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the google chart animation to use when rendering the chart
		/// </summary>
		/// <value>A GoogleChartAnimation enumeration representing the different
		/// options of chart animation provided by Google.</value>
		public GoogleChartAnimation ChartAnimation
		{
			get { return (GoogleChartAnimation)GetValue(ChartAnimationProperty); }
			set { SetValue(ChartAnimationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the duration of the chart animation.
		/// </summary>
		/// <value>An integer representing the duration of the char animation in milliseconds.</value>
		public int ChartAnimationDuration
		{
			get { return (int)GetValue(ChartAnimationDurationProperty); }
			set { SetValue(ChartAnimationDurationProperty, value); }
		}

        /// <summary>
        /// Gets or sets the chart height.
        /// </summary>
        /// <value>The desired chart height in pixels.</value>
        public double ChartHeight
        {
            get { return (double) GetValue(ChartHeightProperty); }
            set { SetValue(ChartHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets the chart width.
        /// </summary>
        /// <value>The desired chart width in pixels.</value>
        public double ChartWidth
        {
            get { return (double) GetValue(ChartWidthProperty); }
            set { SetValue(ChartWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Y axis of the chart which is usually the data values.
        /// </summary>
        /// <value>A string representing the axis title of the Y (data) axis of the chart.</value>
        public string DataAxis
        {
            get { return (string) GetValue(DataAxisProperty); }
            set { SetValue(DataAxisProperty, value); }
        }

        /// <summary>
        /// Gets or sets the chart data.
        /// </summary>
        /// <value>A JSON string containing the chart data used to draw the chart.</value>
        public string DataTable
        {
            get { return (string) GetValue(DataTableProperty); }
            set { SetValue(DataTableProperty, value); }
        }

        /// <summary>
        /// Gets or sets the X axis of the chart which is usually the categories.
        /// </summary>
        /// <value>A string representing the axis title of the X (domain) axis of the chart.</value>
        public string DomainAxis
        {
            get { return (string) GetValue(DomainAxisProperty); }
            set { SetValue(DomainAxisProperty, value); }
        }

        /// <summary>
        /// Gets or sets the chart title.
        /// </summary>
        /// <value>The chart title.</value>
        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Constructors

				[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        static LookGoogleBarChart()
        {
        }

        public LookGoogleBarChart()
        {
            DefaultStyleKey = typeof (LookGoogleBarChart);
        }
        #endregion

        #region Methods

        #region Static Methods
        /// <summary>
        /// Any chart property change rebuilds and reloads the whole page, but only once a
        /// DataContext is set.
        /// </summary>
        private static void OnChartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LookGoogleBarChart chart = sender as LookGoogleBarChart;

            if (chart != null && chart.DataContext != null)
            {
                chart.SetBrowserHtml();
            }
        }

        /// <summary>
        /// Escapes text for a double-quoted JavaScript string inside an HTML script block. Null or
        /// empty becomes "".
        /// </summary>
        private static string EncodeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder encoded = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': encoded.Append("\\\\"); break;
                    case '"': encoded.Append("\\\""); break;
                    case '\n': encoded.Append("\\n"); break;
                    case '\r': encoded.Append("\\r"); break;
                    case '\t': encoded.Append("\\t"); break;
                    default:
                        if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\'' || c == '\u2028' || c == '\u2029')
                        {
                            encoded.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int) c);
                        }
                        else
                        {
                            encoded.Append(c);
                        }
                        break;
                }
            }
            return encoded.ToString();
        }
        #endregion

         #region Non-Static Methods
        protected override void SetBrowserHtml()
        {
            // Calls made before the control is loaded and the browser initialized are dropped, not
            // queued.
            if (!IsLoaded || Browser == null || !Browser.IsBrowserInitialized)
            {
                return;
            }

            // Clears messages from the previous page so that only the new page's messages remain.
            ConsoleMessages?.Clear();

            StringBuilder sb = new StringBuilder(@"<!DOCTYPE html>
<html>
<head>
  <meta name=""viewport"" content=""initial-scale=1.0, user-scalable=no"" />
  <meta charset=""utf-8"">" +
  @"  <style>
    html, body, #chart_div {
      height: 100%;
      margin: 0;
      padding: 0;
      overflow: hidden;    }
  </style>
" + ScriptHelper.IncludeScriptTags(new string[]
    {"https://www.gstatic.com/charts/loader.js", 
    ScriptHelper.JQueryJsPath,
    ScriptHelper.JQueryNewlookJsPath,
    ScriptHelper.TryCatchWrapperJsPath,
    m_GoogleLoaderJsPath,
    m_GoogleBarChartJsPath }) +
  @"  <script type=""text/javascript"">
       $(document).newlookReady(function() { 
           [RENDER_CHART_CALL]       });
  </script>
</head>
<body>
  <div id=""chart_div"" style=""width:[CHART_WIDTH]; height:[CHART_HEIGHT]""></div>
</body>
</html>
");

			// This replacement must come first, because the chart call templates carry the other
			// placeholders.
			sb.Replace("[RENDER_CHART_CALL]", MaterialDesign ? m_MaterialBarChartCall : m_ClassicBarChartCall);
			sb.Replace("[enabled]", this.IsEnabled ? "true" : "false");
			sb.Replace("[TITLE]", EncodeJsString(Title));
			// The invariant culture keeps "." as the decimal separator, so 250.5 is never written
			// as "250,5".
			sb.Replace("[CHART_WIDTH]",
					ChartWidth.ToString(CultureInfo.InvariantCulture) + "px");
			sb.Replace("[CHART_HEIGHT]",
					ChartHeight.ToString(CultureInfo.InvariantCulture) + "px");
			// The enum name is lower-cased, so None becomes "none".
			sb.Replace("[ANIMATION]",
					ChartAnimation.ToString().ToLower());
			sb.Replace("[ANIMATIONDURATION]",
					ChartAnimationDuration.ToString());
			// The data goes in as a raw JSON literal; "</" becomes "<\/", which JavaScript reads
			// back as "</" but which cannot close the script element. Empty or null data becomes
			// "{}".
			sb.Replace("[DATA_SOURCE]",
					!string.IsNullOrEmpty(DataTable) ? DataTable.Replace("</", "<\\/") : "{}");
			sb.Replace("[DOMAIN_AXIS]", EncodeJsString(DomainAxis));
			sb.Replace("[DATA_AXIS]", EncodeJsString(DataAxis));

			string script = sb.ToString();
			try
			{
                Browser.LoadHtml(script, "file:///rendering-bar-chart");
            }
			catch (Exception exc)
			{
				// A load failure is logged with its message only and is not rethrown.
				DebugSingleton.Trace(LogCategory.Error, "LookGoogleBarChart: " + exc.Message);
			}
		}
		#endregion
		#endregion
	}
}
