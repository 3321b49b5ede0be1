/*
 * Shows one web address inside a browser control. It loads a generated HTML page whose only
 * content is a borderless iframe filling the whole page and pointing at Source. A change to Source
 * rebuilds and reloads the page once DataContext is set. SetBrowserHtml overrides the base class
 * and does nothing until the control is loaded and a browser exists.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_Browser", Type = typeof(ChromiumWebBrowser))]
    [TemplatePart(Name = "RootElement", Type = typeof(Grid))]
    public class LookIframe : LookCefBrowser
    {
        /// <summary>
        /// Defaults to the empty string, which gives an iframe with no src attribute. Changes are
        /// ignored while DataContext is null.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
                                                                                               typeof(String),
                                                                                               typeof(LookIframe),
                                                                                               new PropertyMetadata(String.Empty,
                                                                                                                    OnSourcePropertyChanged)
                                                                                              );

        public String Source
        {
            get => (String)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void OnSourcePropertyChanged(DependencyObject sender,
                                                    DependencyPropertyChangedEventArgs e)
        {
            if (sender is LookIframe browser && browser.DataContext != null)
            {
                browser.SetBrowserHtml();
            }
        }

        public LookIframe()
        {
            // Makes the control use the default style keyed to this type instead of the base
            // class's style.
            DefaultStyleKey = typeof(LookIframe);
        }

        protected override void SetBrowserHtml()
        {
            // A Source set before the control is loaded is not shown here. The page is built only
            // when this method runs after loading with a browser in place.
            if (!IsLoaded ||
                Browser == null)
            {
                return;
            }

            // The style gives html, body, the container and the iframe zero margin, no border, no
            // scrollbars and full width and height, so the framed page fills the browser area.
            StringBuilder html = new StringBuilder("<!DOCTYPE html>\n" +
                                                   "<html>\n" +
                                                   "<head>\n" +
                                                   "   <style>\n" +
                                                   "    html, body, #container, iframe {\n" +
                                                   "      margin: 0;" +
                                                   "      overflow: hidden;" +
                                                   "      border: 0 none;" +
                                                   "      width: 100%;" +
                                                   "      height: 100%;" +
                                                   "    }\n" +
                                                   "   </style></head>\n" +
                                                   "<body>\n" +
                                                   "<div id=\"container\"><iframe [IFrameSource] ></iframe>\n" +
                                                   "</div>\n" +
                                                   "</body>\n" +
                                                   "</html>\n");
            // An empty Source gives an iframe with no src attribute, so an empty frame. A relative
            // or malformed Source also gives an iframe with no src attribute.
            html.Replace("[IFrameSource]", Uri.TryCreate(Source, UriKind.Absolute, out Uri sourceUri) ? $"src=\"{sourceUri.AbsoluteUri}\"" : String.Empty);
            // The replacement above uses AbsoluteUri, the escaped form of the parsed address,
            // rather than the raw Source text.
            String pageSource = html.ToString();

            try
            {
                Browser.LoadHtml(pageSource, "file:///rendering-iframe/");
            }
            catch (Exception)
            {
            }
        }
    }
}
