/*
 * Code-behind for the dialog that hosts the WSDL browser. Its DataContext is expected to be a
 * WSDLBrowser. Each button handler forwards to it under a wait cursor, passing the dialog's own
 * simple or advanced flag. The selection handler enables Copy only when an operation node is
 * selected.
 */
using System.Windows;
using ixrinia.Controls;
using System.Windows.Controls;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
  /// <summary>
  /// Interaction logic for WSDLBrowserDialog.xaml
  /// </summary>
  public partial class WSDLBrowserDialog : Window
  {

    #region Member Variables
    /// <summary>
    /// Starts false, which is the simple view. It is passed to every Go, so a new tree is drawn in
    /// the current mode.
    /// </summary>
    private bool _bAdvancedView;
    #endregion Member Variables


    #region Constructor
    public WSDLBrowserDialog()
    {
      InitializeComponent();
    }
   
    #endregion Constructor


    #region Event Handlers
    /// <summary>
    /// Called when the Go button is clicked.
    /// </summary>
    private void Go_Click(object sender, RoutedEventArgs e)
    {
      using (new WaitCursor())
      {
        WSDLBrowser myPane = (WSDLBrowser)this.DataContext;
        myPane.Go(_bAdvancedView);
      }
    }
    /// <summary>
    /// Called when the Advanced button is clicked.
    /// </summary>
    private void Advanced_Click(object sender, RoutedEventArgs e)
    {
      // The button label names the view a click will switch to, not the current one.
      _bAdvancedView = !_bAdvancedView;
      if (_bAdvancedView)
      {
        btnAdvanced.Content = "<< Simple";
      }
      else
      {
        btnAdvanced.Content = "Advanced >>";
      }

      using (new WaitCursor())
      {
        WSDLBrowser myPane = (WSDLBrowser)this.DataContext;
        myPane.ToggleAdvancedView(_bAdvancedView);
      }
    }
    /// <summary>
    /// Copy contents to the clipboard.
    /// </summary>
    private void Copy_Click(object sender, RoutedEventArgs e)
    {
      TreeViewItem tviPort = (TreeViewItem)tvWSDL.SelectedItem;
      if (tviPort != null)
      {
        using (new WaitCursor())
        {
          WSDLBrowser myPane = (WSDLBrowser)this.DataContext;
          myPane.CopyToClipboard(tviPort);
        }
      }

    }

    /// <summary>
    /// Called when the selected item changes.
    /// </summary>
    private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      bool bEnable = false;
      // With no WSDLBrowser as data context, the handler returns and the Copy state is left
      // unchanged.
      WSDLBrowser myPane = this.DataContext as WSDLBrowser;

      if (myPane == null)
      {
        return;
      }

      TreeViewItem tvi = tvWSDL.SelectedItem as TreeViewItem;
      if (tvi != null)
      {
        TreeViewItem tviParent = tvi.Parent as TreeViewItem;
        if (tviParent != null)
        {
          // The same parent-header test as in CopyToClipboard, so Copy is enabled exactly for the
          // items that method acts on.
          if ((tviParent.Header != null) && (tviParent.Header.ToString() == "Operations"))
          {
            bEnable = true;
          }
        }
      }

      myPane.IsCopyButtonEnabled = bEnable;
    }

    #endregion Event Handlers
  }
}
