/*
 * Hosts the options window, where a selector bar switches which of three panels (general, user,
 * browser) is shown. A skin combo box reapplies the application skin through the app object, and a
 * browse button writes a chosen file path into the view model's SmartFrame URL. Selection changes
 * on the bar and clicks on its items both go through SetVisible, which maps an item's position to
 * a section. On load the window's system-menu style bit is cleared through user32, and OK closes
 * the window with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using ixrinia.Controls;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window
    {
        #region Win32 Helpers
        const int GWL_STYLE = -16; //Win32 index of the window's style
        const int WS_SYSMENU = 0x80000; //Win32 style bit for the system menu

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        #endregion Win32 Helpers


        public OptionsDialog()
        {
            InitializeComponent();
            selectorBar.SelectionChanged += new SelectionChangedEventHandler(selectorBar_SelectionChanged);
        }

        private void selectorBar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SelectorBarItem group = e.AddedItems[0] as SelectorBarItem;
                selectorBar.ActiveItem = group;
                SetVisible(group);
            }
        }

        private void OnSelectorBarClick(object sender, RoutedEventArgs e)
        {
            SetVisible(sender as SelectorBarItem);
        }

        private void SetVisible(SelectorBarItem item)
        {
            // The item's index in the bar is cast straight to OptionSection, so the order of the
            // bar's items must match the enum's values; an item not found in the bar yields -1.
            OptionSection id = (OptionSection) selectorBar.Items.IndexOf(item);

            // Hidden rather than Collapsed keeps the layout space of each unselected panel
            // reserved.
            panelGeneral.Visibility = id == OptionSection.General ? Visibility.Visible : Visibility.Hidden;
            panelUser.Visibility = id == OptionSection.User ? Visibility.Visible : Visibility.Hidden;
            panelBrowser.Visibility = id == OptionSection.Browser ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnSkinSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeveloperApp app = (DeveloperApp) Application.Current;
            if (cbSkin.SelectedItem != null)
            {
                ComboBoxItem item = (ComboBoxItem) cbSkin.SelectedItem;
                string style = (string) item.Content;
                // The skin is reapplied only when the chosen name differs from the one stored in
                // the frame options, so picking the current skin does nothing.
                if (style != app.Frame.Options.SkinName)
                {
                    using (new WaitCursor())
                    {
                        int savedIndex = cbSkin.SelectedIndex;
                        app.ApplySkin(style);
                        cbSkin.SelectedIndex = savedIndex;   // the programmatic restore of the selection shouldn't redo the application
                    }
                }
            }
            // Marking the routed event handled stops this selection change from bubbling further
            // up the element tree.
            e.Handled = true;
        }

        private void OnBrowseForSmartFrameClick(object sender, RoutedEventArgs e)
        {
            var path = BrowseForSmartFrame();
            // A null path means the dialog was cancelled, and the URL is then left unchanged.
            if (path != null)
            {
                OptionsDialogViewModel viewModel = DataContext as OptionsDialogViewModel;
                viewModel.SmartFrameURL = path;
            }
            e.Handled = true;
        }

        private string BrowseForSmartFrame()
        {
            CommonFileDialog dlg = new CommonFileDialog();
            dlg.Title = "Browsing for SmartFrame";
            dlg.Filters.Add(new CommonFileDialog.FileFilter("HTML Application Files (*.hta)", "*.hta"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("HTML Files (*.html, *.htm)", "*.html;*.htm"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));

            dlg.DefaultExtension = "*.html";
            if (dlg.ShowOpenDialog(this))
            {
                // The resolver's relative path is returned when File.Exists finds it against the
                // current directory; otherwise the dialog's absolute file name is returned.
                var  path = ixrinia.Utilities.DataPathResolver.AbsoluteToRelative(dlg.FileName);
                if (System.IO.File.Exists(path))
                {
                    return path;
                }
                return dlg.FileName;
            }
            return null;
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it and hands true
            // back to the caller.
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The native handle exists once the window has loaded; clearing WS_SYSMENU from the
            // style removes the title bar's system menu and its close button.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
