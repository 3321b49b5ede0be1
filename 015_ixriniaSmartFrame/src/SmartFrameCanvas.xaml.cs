/*
 * Hosts a CefSharp browser that reports where tagged elements of the loaded page sit on screen.
 * Each time a page finishes loading, it runs a script in the main frame that collects each tagged
 * object element's id, bounding rectangle and visibility as JSON. The JSON is then deserialized on
 * the canvas's dispatcher and passed to RuntimeClients.Update. EvaluateScriptAsync is public and
 * writes failures to the browser console instead of throwing. The Runtimes, RuntimeClients and
 * Title dependency properties hold the canvas's bindable data.
 */
using CefSharp;
using CefSharp.Wpf;
using ixrinia.RuntimeClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using static CefSharp.WebBrowserExtensions;

namespace ixrinia.SmartFrame
{
    public partial class SmartFrameCanvas : Canvas, IComponentConnector
    {
        public static readonly DependencyProperty RuntimesProperty = DependencyProperty.Register(
            "Runtimes", typeof(IEnumerable<IRuntimeClient>), typeof(SmartFrameCanvas), new PropertyMetadata(null));

        public static readonly DependencyProperty RuntimeClientsProperty = DependencyProperty.Register(
            "RuntimeClients", typeof(IRuntimeClients), typeof(SmartFrameCanvas), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(SmartFrameCanvas), new FrameworkPropertyMetadata(string.Empty));

        public IEnumerable<IRuntimeClient> Runtimes
        {
            get => (IEnumerable<IRuntimeClient>)GetValue(RuntimesProperty);
            set => SetValue(RuntimesProperty, value);
        }

        public IRuntimeClients RuntimeClients
        {
            get => (IRuntimeClients)GetValue(RuntimeClientsProperty);
            set => SetValue(RuntimeClientsProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public SmartFrameCanvas()
        {
            InitializeComponent();
        }

        private void OnBrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {
            // The event is raised both when loading starts and when it ends; only the end is
            // handled, since elements can only be measured once the page is loaded.
            if (args.IsLoading)
            {
                return;
            }

            // Queued at Input priority on the canvas's dispatcher and not awaited;
            // EvaluateScriptAsync catches its own exceptions, so none escape this lambda.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(async () => await UpdateClientRectAsync()));
        }

        public async Task EvaluateScriptAsync(string javascript, Action<object> scriptExecutedAction)
        {
            // Without a browser the script is not run and the callback is never invoked.
            if (Browser == null)
            {
                return;
            }

            try
            {
                // The frame is disposed only after the awaited script has finished.
                using (var frame = Browser.GetMainFrame())
                {
                    var response = await frame.EvaluateScriptAsync(javascript);

                    // The callback runs only on success; a failed evaluation or a thrown exception
                    // logs the message together with the whole script text instead.
                    if (response.Success)
                    {
                        scriptExecutedAction(response.Result);
                    }
                    else
                    {
                        Browser.ConsoleWriteError($"FAILED: {response.Message} {javascript}");
                    }
                }
            }
            catch (Exception e)
            {
                Browser.ConsoleWriteError($"FAILED: {e.Message} {javascript}");
            }
        }
        
        /// <summary>
        /// The script skips object tags without a data-id attribute and returns a JSON array; one
        /// visible tagged element yields [{"id":…,"rect":{…},"visible":true}], and visible is false
        /// when its computed display is none.
        /// </summary>
        private async Task UpdateClientRectAsync()
        {
            await EvaluateScriptAsync(
              @"(function() {
    console.log('Updating clients.');

    var $clientObjects = localjq('object[classid=""CLSID:CFFE5E18-79B9-431C-8CE2-AE55A16E7C09""]');

    console.debug('Found [' + $clientObjects.length + '] object tags.');

    var clientsAdded = $clientObjects
        // ignore objects with no 'data-id' attribute
        .filter(function () {
            var $clientObject = localjq(this);
            return (typeof $clientObject.data('id') !== 'undefined');
        })
        .map(function () {
                var $clientObject = localjq(this);
                return {
                    id: $clientObject.data('id'),
                    rect: $clientObject[0].getBoundingClientRect(),
                    visible: window.getComputedStyle($clientObject[0]).display !== 'none'
                };
            }).toArray();

    console.log(JSON.stringify(clientsAdded));

    return JSON.stringify(clientsAdded);
})();",
                @object =>
                {
                    // since we are in a different thread we need to marshal the call to the right thread.
                    Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        // The cast assumes the script's result is the JSON string it builds; if
                        // RuntimeClients is null the update is skipped.
                        var updatedClients = JsonConvert.DeserializeObject<ClientUpdate[]>((string)@object);
                        RuntimeClients?.Update(updatedClients);
                    }));
                });
        }

        private void OnItemsRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
          // RequestBringIntoView bubbles, so marking it handled stops ancestors such as a
          // ScrollViewer from scrolling to the element that raised it.
          e.Handled = true; 
        }       
    }
}
