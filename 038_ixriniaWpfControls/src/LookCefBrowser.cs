using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Represents a WPF chromium based browser control.
    /// </summary>
    [TemplatePart(Name = "PART_Browser", Type = typeof(ChromiumWebBrowser))]
    public abstract class LookCefBrowser : Control
    {
        /// <summary>
        /// Identifies the ConsoleMessages dependency property.
        /// </summary>
        public static readonly DependencyProperty ConsoleMessagesProperty = DependencyProperty.Register("ConsoleMessages", typeof(ObservableCollection<ConsoleMessageEventArgs>), typeof(LookCefBrowser), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the native chromium browser that hosts the HTML.
        /// </summary>
        public ChromiumWebBrowser Browser
        {
            // Null when the template has no PART_Browser. It is replaced on each template
            // application.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the console messages from the browser control.
        /// </summary>
        public ObservableCollection<ConsoleMessageEventArgs> ConsoleMessages
        {
            get
            {
                return (ObservableCollection<ConsoleMessageEventArgs>)GetValue(ConsoleMessagesProperty);
            }
            set
            {
                SetValue(ConsoleMessagesProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.Browser = this.GetTemplateChild("PART_Browser") as ChromiumWebBrowser;

            if (this.Browser != null)
            {
                this.Browser.ConsoleMessage += this.OnBrowserConsoleMessage;
                // Runs SetBrowserHtml on every change of the flag without checking its new value,
                // so implementations should tolerate being called more than once.
                this.Browser.IsBrowserInitializedChanged += (sender, args) =>
                {
                    // you cannot connect data to the browser unless it has been constructed / initialized.
                    // The browser is constructed after the Xaml has been initialized ... so we do the following.
                    // event: IsBrowserInitializedChanged will let you know when the browser has been initialized.
                    this.Dispatcher.Invoke(new Action(this.SetBrowserHtml), DispatcherPriority.Input);
                };
            }
        }

        /// <summary>
        /// called when the browser has been initialized.
        /// </summary>
        protected abstract void SetBrowserHtml();

        /// <summary>
        /// Handles console messages raised by the browser.
        /// </summary>
        /// <param name="sender">the objec that raised the event.</param>
        /// <param name="e">a message string</param>
        private void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // Empty messages are dropped before any dispatch.
            if (string.IsNullOrEmpty(e.Message))
                return;

            // Dependency property values may only be read or set on the control's thread, so the
            // collection is updated through the Dispatcher.
            this.Dispatcher.Invoke(new Action( () =>
            {
                // Add Message to our collection of console messages
                // Requires that we crawl through the collection to find out if the message is already in
                // the collection ... this is because when JavaScript triggers messages, they tend to be sent
                // on each mouse movement.
                if (this.ConsoleMessages == null)
                {
                    // Created lazily through the property setter, so bindings see the new
                    // collection.
                    this.ConsoleMessages = new ObservableCollection<ConsoleMessageEventArgs>();
                }
                // A LINQ query which says ... in our collection of ConsoleMessages, is there a
                // ConsoleMessage that has its Message property equal to the incoming message.
                if (this.ConsoleMessages.All(m => m.Message != e.Message))
                {
                    // if not: then add it.
                    this.ConsoleMessages.Add(e);
                }
            }));
        }
    }
}
