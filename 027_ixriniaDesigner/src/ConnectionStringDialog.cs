/*
 * Edits a ConnectionInfo held as the window's DataContext. The ConnectionString setter wraps a
 * string in a new ConnectionInfo, the bound controls edit it, and the getter reads the result
 * back. PasswordBox.Password cannot be data-bound, so the password is copied by hand in both
 * directions: into the box whenever the DataContext changes, and back into the model on every
 * PasswordChanged event. OK and Cancel set DialogResult, which closes the modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
  /// <summary>
  /// Interaction logic for ConnectionStringDialog.xaml
  /// </summary>
  public partial class ConnectionStringDialog : Window, INotifyPropertyChanged
  {
    public ConnectionStringDialog()
    {
      InitializeComponent();
      // The connection list is filled only when a SidRepository service is registered; otherwise
      // the combo stays empty.
      SidRepository repository = ServiceProvider.Current.GetService<SidRepository>();
      if (repository != null)
        cbConnection.ItemsSource = repository.ConnectionManager.Connections;
      cbCCSID.ItemsSource = CodePageList.CodePages;

      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ConnectionInfo connectionInfo = DataContext as ConnectionInfo;
      if (connectionInfo != null)
        txtPassword.Password = connectionInfo.Password;
    }
    
    /// <summary>
    /// Virtual so a derived dialog can wrap the string in a different model type; with no
    /// DataContext the getter returns an empty string.
    /// </summary>
    public virtual string ConnectionString
    {
      get
      {
        if (DataContext == null)
          return "";

        return (DataContext as ConnectionInfo).ConnectionString;
      }

      set
      {
        DataContext = new ConnectionInfo(value);
      }
    }


    public virtual string ExtendedConnectionString
    {
      get
      {
        if (DataContext == null)
          return "";

        return (DataContext as DataLink).ExtendedConnectionString;
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region Dialog Management

    private void OK_Click(object sender, RoutedEventArgs e)
    {
      ConnectionInfo connectionInfo = DataContext as ConnectionInfo;
      // Assigning the string back goes through the possibly overridden setter, which replaces the
      // DataContext with a model rebuilt from the edited string.
      ConnectionString = connectionInfo.ConnectionString;

      DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }
    #endregion

    #region Event Handling
    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
      (DataContext as ConnectionInfo).Password = txtPassword.Password;
    }

    #endregion
  }
}
