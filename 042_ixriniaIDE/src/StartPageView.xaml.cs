/*
 * Code-behind for the start page control. After its markup is loaded, it handles its own Unloaded
 * event by calling LoadHtml on the embedded browser with a blank-page string.
 */
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE {
    /// <summary>
    /// Interaction logic for StartPageView.xaml
    /// </summary>
    public partial class StartPageView : UserControl {
        #region Constructors
        public StartPageView() {
            InitializeComponent();
            Unloaded += OnStartPageViewUnloaded;
        }
        #endregion

        #region Private Methods
        private void OnStartPageViewUnloaded(object sender, RoutedEventArgs e) {
            StartPageBrowser.LoadHtml("http://about:blank", false);
        }
        #endregion
    }
}
