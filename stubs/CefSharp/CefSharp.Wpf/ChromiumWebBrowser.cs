// Stand-in for CefSharp.Wpf.ChromiumWebBrowser (CefSharp.Wpf package, not served here): only the
// members ixrinia calls. The page is shown in WPF's WebBrowser control; it runs no Chromium, so no
// console message is ever raised.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public partial class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            "Address", typeof(string), typeof(ChromiumWebBrowser), new FrameworkPropertyMetadata(null, OnAddressChanged));

        public static readonly DependencyProperty IsBrowserInitializedProperty = DependencyProperty.Register(
            "IsBrowserInitialized", typeof(bool), typeof(ChromiumWebBrowser), new PropertyMetadata(false, OnIsBrowserInitializedChanged));

        private WebBrowser m_Browser;
        private string m_Html;
        private bool m_IsLoading;

        public ChromiumWebBrowser()
        {
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Raised for each console message of the page.
        /// </summary>
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        /// <summary>
        /// Raised when the browser becomes ready (or stops being ready).
        /// </summary>
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public bool IsBrowserInitialized
        {
            get { return (bool)GetValue(IsBrowserInitializedProperty); }
            private set { SetValue(IsBrowserInitializedProperty, value); }
        }

        public void Load(string url)
        {
            SetPage(null, url);
        }

        public void LoadHtml(string html, string url)
        {
            SetPage(html ?? string.Empty, url);
        }

        public void Dispose()
        {
            m_Browser?.Dispose();
            m_Browser = null;
            IsDisposed = true;
            Content = null;
            IsBrowserInitialized = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_Browser == null)
            {
                m_Browser = new WebBrowser();
                HookBrowser(m_Browser);
                Content = m_Browser;
                IsBrowserInitialized = true;
                Navigate(Address);
            }
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ChromiumWebBrowser)d;
            // An address bound or set from outside opens that page.
            if (!browser.m_IsLoading)
            {
                browser.m_Html = null;
                browser.Navigate((string)e.NewValue);
            }
        }

        private void SetPage(string html, string url)
        {
            m_Html = html;
            m_IsLoading = true;
            try
            {
                Address = url;
            }
            finally
            {
                m_IsLoading = false;
            }

            Navigate(url);
        }

        private static void OnIsBrowserInitializedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ChromiumWebBrowser)d;
            browser.IsBrowserInitializedChanged?.Invoke(browser, e);
        }

        /// <summary>
        /// Shows the HTML text given to LoadHtml, else opens the address.
        /// </summary>
        private void Navigate(string url)
        {
            if (m_Browser == null)
            {
                return;
            }

            if (m_Html != null)
            {
                m_Browser.NavigateToString(FilterMainFrameHtml(m_Html.Length == 0 ? "<html></html>" : m_Html, url));
            }
            else if (!string.IsNullOrEmpty(url))
            {
                m_Browser.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
            }
        }
    }
}
