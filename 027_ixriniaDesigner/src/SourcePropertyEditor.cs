using System;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;

using ixrinia.Utilities;
using ixrinia.Database;
using ixrinia.Fields;

namespace ixrinia.Designer
{
  public class SourcePropertyEditor : ComboBoxPropertyEditor
  {
    /// <summary>
    /// One shared empty sequence, used as a placeholder until the table names are loaded.
    /// </summary>
    static readonly IEnumerable s_EmptyItemSource = Enumerable.Empty<string>();

    private IEnumerable m_ItemsSource;

    public SourcePropertyEditor(PropertyItem item) : base(item)
    {
      // listen to the property changed event of the connection string and server to update the items source
      // if the connection string or database server type are changed.
      if (this.PropertyItem.Objects.FirstOrDefault() is INotifyPropertyChanged notifyObject)
      {
        // Only the first selected object is watched, which matches the single-object lookup in
        // ItemsSource.
        notifyObject.PropertyChanged += OnFieldInstancePropertyChanged;
      }
    }

    private void OnFieldInstancePropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
    {
      // if property name is null or empty, or the property is the connection string or server,
      // set the items source back to null so to refresh next time.
      if (string.IsNullOrEmpty(eventArgs.PropertyName)
          || eventArgs.PropertyName == nameof(IDataGridField.ConnectionString)
          || eventArgs.PropertyName == nameof(IDataGridField.Server))
      {
        this.SetItemsSource(null);
      }
    }

    // defer the running of the expensive logic into the idle event of the dispatcher to
    // let the UI thread finish other logic.
    public override IEnumerable ItemsSource
    {
      get
      {
        if (m_ItemsSource != null)
          return m_ItemsSource;

        // Until the queued work finishes, each read of ItemsSource queues another lookup, so
        // several may be queued at once.
        Application.Current.Dispatcher.BeginInvoke(
          new Action(() => 
          {
            try
            {
              // if multiple items selected the bind with empty list
              if (this.PropertyItem.IsMultipleValues)
              {
                m_ItemsSource = s_EmptyItemSource;
                return;
              }

              // if not multiple values, get the table names (otherwise its too expensive)
              if ((this.PropertyItem.Objects.FirstOrDefault() is IDataGridField dataGrid) 
                  && !string.IsNullOrWhiteSpace(dataGrid.ConnectionString) 
                  && dataGrid.Server == DBServerType.Caché)
              {
                m_ItemsSource = GetTableNamesEnumerable(dataGrid.Server, dataGrid.ConnectionString);
              }
              else
              {
                m_ItemsSource = s_EmptyItemSource;
              }

              OnPropertyChanged(nameof(this.ItemsSource));
            }
            catch (Exception ex)
            {
              // A failed connection is shown as the property's error and tooltip instead of being
              // thrown on the dispatcher.
              this.PropertyItem.Error = ex.Message;
              m_ItemsSource = s_EmptyItemSource;
              OnPropertyChanged(nameof(this.ItemsSource));
              OnPropertyChanged(nameof(this.ToolTip));
            }
          }),
          DispatcherPriority.ApplicationIdle);

        // return a default empty items source until updated on the idle dispatcher.
        return s_EmptyItemSource;
      }
    }

    private void SetItemsSource(IEnumerable itemsSource)
    {
      m_ItemsSource = itemsSource;
      this.OnPropertyChanged(nameof(this.ItemsSource));
    }

    /// <summary>
    /// Returns the possible select sources for a database connection.
    /// </summary>
    /// <returns>The table names of the database.</returns>
    private static IEnumerable GetTableNamesEnumerable(DBServerType serverType, string connectionString)
    {
      // get the table names.
      var sourcesList = new List<string>();
      using (IDbConnection connection = DbConnectionFactory.Instance.Create(serverType, connectionString))
      {
        connection.Connect();

        IDbRecordSet rs = connection.OpenSchema(SchemaQueryType.Tables);
        // A recordset that is at both BOF and EOF has no rows.
        if (rs != null && (rs.BOF == false || rs.EOF == false))
        {
          if (rs.TryMove(DBMoveOption.First) && rs.EOF == false)
          {
            do 
            {
              // The table name is read from column index 2 of the schema rowset.
              IDbField field = rs.Fields[2];
              if (field != null)
              sourcesList.Add((string)field.Value);
            } 
            while (rs.TryMove(DBMoveOption.Next) && rs.EOF == false);
          }
        }
      }

      return sourcesList;
    }
  }
}
