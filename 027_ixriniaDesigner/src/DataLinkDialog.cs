/*
 * Reuses the connection string dialog for data links: setting ConnectionString wraps it in a
 * DataLink, the title and port label change, and a DataLinkTabItem tab is appended.
 */
using System.Windows;


namespace ixrinia.Designer
{
  public class DataLinkDialog : ConnectionStringDialog
  {
    public override string ConnectionString
    {
      set
      {
        DataContext = new DataLink(value);
      }
    }

    public string ExpandedConnectionString => (DataContext as DataLink).ExtendedConnectionString;

    public DataLinkDialog()
      : base()
    {
      InitializeComponent();
      Title = "Data Link Properties";
      lbPort.Content = "DRDA Port";
      
      tabControl.Items.Add(new DataLinkTabItem());
    }
  }
}
