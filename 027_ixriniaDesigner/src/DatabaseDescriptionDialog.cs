/*
 * Window whose buttons forward to a DatabaseDescriptionDialogViewModel held as DataContext. The
 * Go, Advanced and Copy handlers each call the matching view model method, with Go running under a
 * wait cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Utilities;


namespace ixrinia.Designer
{
  /// <summary>
  /// Interaction logic for DatabaseDescriptionDialog.xaml
  /// </summary>
  public partial class DatabaseDescriptionDialog : Window, IModalWindowView, IView
  {
    public DatabaseDescriptionDialog()
    {
      InitializeComponent();
    }

    #region OnClick Events

    private void Go_Click(object sender, RoutedEventArgs e)
    {
      Cursor = Cursors.Wait;
      ((DatabaseDescriptionDialogViewModel) DataContext).Go();
      Cursor = Cursors.Arrow;
    }

    /// <summary>
    /// For DB2 the connection is edited in a modal DataLinkDialog owned by this window, and both
    /// strings are copied back only on OK. Other server types pass through the static
    /// ADOProperties, whose result replaces the connection string.
    /// </summary>
    private void Prompt_Click(object sender, RoutedEventArgs e)
    {
      var dlg = (DatabaseDescriptionDialogViewModel) DataContext;
      if (dlg.ServerType == DBServerType.DB2)
      {
        var formConnectionString = new DataLinkDialog();
        formConnectionString.ConnectionString = dlg.ConnectionString;

        formConnectionString.Owner = this;
        formConnectionString.ShowDialog();

        // DialogResult is a nullable bool, so a dialog closed without a result counts as
        // cancelled.
        if (formConnectionString.DialogResult == true)
        {
          dlg.ConnectionString = formConnectionString.ConnectionString;
          dlg.ExtendedConnectionString = formConnectionString.ExtendedConnectionString;
        }
      }
      else
        dlg.ConnectionString = DatabaseDescriptionDialogViewModel.ADOProperties(dlg.ConnectionString);
    }

    private void Advanced_Click(object sender, RoutedEventArgs e)
    {
      ((DatabaseDescriptionDialogViewModel) DataContext).Advanced();
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
      ((DatabaseDescriptionDialogViewModel) DataContext).CopyToClipboard();
    }

    #endregion

    #region Event Handling
    /// <summary>
    /// Selected index 1 enables the cursor location, cursor type, lock and command combos; every
    /// other index disables all four.
    /// </summary>
    private void ServerType_SelectionChanged(object sender, RoutedEventArgs e)
    {
      if (cbServerType.SelectedIndex == 1)
      {
        cbCursorLocation.IsEnabled = true;
        cbCursorType.IsEnabled = true;
        cbLockType.IsEnabled = true;
        cbCommandType.IsEnabled = true;
      }
      else
      {
        cbCursorLocation.IsEnabled = false;
        cbCursorType.IsEnabled = false;
        cbLockType.IsEnabled = false;
        cbCommandType.IsEnabled = false;
      }
    }
    #endregion
  }
}
