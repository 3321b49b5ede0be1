/*
 * Replaces Chromium's own right-click menu with a WPF ContextMenu that is built and attached on
 * the browser control's dispatcher thread. RunContextMenu adds a Print item bound to the parent
 * SmartFrameWindow's print command and, unless that window hides developer tools, a separator and
 * a Developer Tools item. OnContextMenuDismissed detaches the menu again. OnBeforeContextMenu
 * leaves the model untouched, and OnContextMenuCommand returns false.
 */
using CefSharp;
using CefSharp.Wpf;
using ixrinia.Resources;
using ixrinia.Utilities.UI;

namespace ixrinia.SmartFrame
{
    public class CefContextMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
           
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            var cwb = (ChromiumWebBrowser)browserControl;
            // CefSharp calls this handler off the WPF thread, so the ContextMenu property is only
            // touched through the control's Dispatcher.
            cwb?.Dispatcher.Invoke(() => cwb.ContextMenu = null);
        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            var cef = (ChromiumWebBrowser)browserControl;
            cef?.Dispatcher.Invoke(() =>
            {
                SmartFrameWindow? window = cef.FindParent<SmartFrameWindow>();
                // Without a SmartFrameWindow ancestor, isRestricted is false, so the Developer
                // Tools item is shown and the Print item has no command.
                bool isRestricted = window?.HideDeveloperTools ?? false;

                System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu {
                    IsOpen = true
                };

                contextMenu.Items.Add(new System.Windows.Controls.MenuItem()
                {
                    Header = UIStrings.MenuPrint,
                    Command = window?.PrintSmartFrameCommand,
                    Icon = new System.Windows.Controls.Image()
                        {Source = ResourceHelper.LoadImage("lookPrintImage", "lookUnknownImage")}
                });

                if (!isRestricted)
                {
                    contextMenu.Items.Add(new System.Windows.Controls.Separator());
                    contextMenu.Items.Add(new System.Windows.Controls.MenuItem()
                    {
                        Header = UIStrings.MenuDeveloperTools,
                        Command = new DelegateCommand((arg) => cef.ShowDevTools()),
                        Icon = new System.Windows.Controls.Image()
                            {Source = ResourceHelper.LoadImage("lookDevToolsImage", "lookUnknownImage")}
                    });
                }
                cef.ContextMenu = contextMenu;
            });
            // Returning true tells CefSharp the menu has been handled, so Chromium shows no menu
            // of its own.
            return true;
        }
    }
}
