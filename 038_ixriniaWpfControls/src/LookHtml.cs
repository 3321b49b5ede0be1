/*
 * Shows caller-supplied HTML in an embedded Chromium browser. Changing HtmlContent, either
 * scroll-bar setting or IsEnabled calls SetBrowserHtml once a DataContext is present.
 * SetBrowserHtml loads HtmlContent unchanged after the control is loaded and a browser is present.
 */
using System;
using System.Windows;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_Browser", Type = typeof(CefSharp.Wpf.ChromiumWebBrowser))]
    public class LookHtml : LookCefBrowser
    {
        /// <summary>
        /// Complete markup handed as is to LoadHtml; nothing here escapes or wraps it.
        /// </summary>
        public static readonly DependencyProperty HtmlContentProperty = DependencyProperty.Register("HtmlContent", typeof(string), typeof(LookHtml), new PropertyMetadata("", OnHtmlPropertyChanged));
        public string HtmlContent
        {
            get { return (string)GetValue(HtmlContentProperty); }
            set { SetValue(HtmlContentProperty, value); }
        }
        private static void OnHtmlPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var c = sender as LookHtml;
            if (c?.DataContext != null)
                c.SetBrowserHtml();
        }

        /// <summary>
        /// Defaults to Auto; a change reloads the page through SetBrowserHtml, the same path a
        /// content change takes.
        /// </summary>
        public static readonly DependencyProperty ShowVertScrollBarProperty = DependencyProperty.Register("ShowVertScrollBar", typeof(ShowScroll), typeof(LookHtml), new PropertyMetadata(ShowScroll.Auto, OnShowVertScrollBarChanged));
        public ShowScroll ShowVertScrollBar
        {
            get { return (ShowScroll)GetValue(ShowVertScrollBarProperty); }
            set { SetValue(ShowVertScrollBarProperty, value); }
        }
        private static void OnShowVertScrollBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var c = sender as LookHtml;
            if (c?.DataContext != null)
                c.SetBrowserHtml();
        }

        public static readonly DependencyProperty ShowHorzScrollBarProperty = DependencyProperty.Register("ShowHorzScrollBar", typeof(ShowScroll), typeof(LookHtml), new PropertyMetadata(ShowScroll.Auto, OnShowHorzScrollBarChanged));
        public ShowScroll ShowHorzScrollBar
        {
            get { return (ShowScroll)GetValue(ShowHorzScrollBarProperty); }
            set { SetValue(ShowHorzScrollBarProperty, value); }
        }
        private static void OnShowHorzScrollBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var c = sender as LookHtml;
            if (c?.DataContext != null)
                c.SetBrowserHtml();
        }

        /// <summary>
        /// Overrides the IsEnabled metadata for this type only. The default stays true, and
        /// OnHtmlPropertyChanged is attached, so toggling IsEnabled reloads the page in the same
        /// way as a content change.
        /// </summary>
        static LookHtml()
        {
            // http://stackoverflow.com/questions/3738692/how-do-i-override-the-dependencyproperty-metadata-in-derived-classes-for-the-com
            LookCefBrowser.IsEnabledProperty.OverrideMetadata(typeof(LookHtml), new UIPropertyMetadata(true, OnHtmlPropertyChanged)); // -- http://stackoverflow.com/questions/951536/how-can-i-use-uipropertymetadata-to-change-each-instances-default-value
        }

        public LookHtml()
        {
            this.DefaultStyleKey = typeof(LookHtml);
        }

        /// <summary>
        /// Checks IsLoaded and a non-null Browser before loading. Any exception from LoadHtml is
        /// discarded without a trace.
        /// </summary>
        protected override void SetBrowserHtml()
        {
            if (!IsLoaded)
                return;

            if (Browser == null)
                return;

            try
            {
                Browser.LoadHtml(HtmlContent, @"file:///rendering-html");
            }
            catch (Exception)
            {
            }
        }

    }
}
