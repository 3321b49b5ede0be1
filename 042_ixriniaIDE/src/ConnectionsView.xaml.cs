using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ixrinia.Controls;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
  /// <summary>
  /// Interaction logic for ConnectionsView.xaml
  /// </summary>
  public partial class ConnectionsView : UserControl
  {
    public ConnectionsView()
    {
      InitializeComponent();

      // Create the sort descriptions so that any change to the CollectionViewSource that gets created
      // from this list view will be sorted.
      this.lvConnections.Items.SortDescriptions.Add(new SortDescription(ixrinia.Resources.UIStrings.Name, ListSortDirection.Ascending));
    }

    /// <summary>
    /// Set on the first Loaded so the subscription and first selection happen once, even when
    /// Loaded fires again after the control re-enters the visual tree.
    /// </summary>
    private bool IsLoadedCalled { get; set; }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (IsLoadedCalled)
      {
        return;
      }
      IsLoadedCalled = true;

      // When we are first loaded, ensure we monitor property changes.
      var viewModel = DataContext as ConnectionsViewModel;
      // Requires DataContext to be a ConnectionsViewModel by the first Loaded; the `as` cast
      // yields null for anything else.
      viewModel.PropertyChanged += OnConnectionsPropertyChanged;

      // Set the focus to the list box and select the first item.
      this.lvConnections.Focus();
      if (this.lvConnections.Items.Count > 0)
      {
        this.lvConnections.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// There is no good way to do this binding in XAML, basically because the New Command source is deep in our merged
    /// resource templates.  This should happen AFTER the view has been loaded, otherwise the dictionaries may not
    /// have fully loaded and we will fail to find it.
    /// </summary>
    private void CommandSinkUpdatedHandler(object sender, DataTransferEventArgs args)
    {
      // The lookup waits for the next Loaded so the merged dictionaries holding the New binding
      // are in place. Cast throws if any binding isn't a CommandSinkBinding, and Single throws
      // unless exactly one binds New.
      this.Loaded += (s, a) =>
      {
        var commandBinding = CommandBindings.Cast<CommandSinkBinding>().Single(x => x.Command == ApplicationCommands.New);
        commandBinding.Executed += NewCommand_Executed;
      };
    }

    /// <summary>
    /// Handle the new command by setting the focus to the first field in the connection view and selecting all text.
    /// </summary>
    private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Get our first control.  We need to do this at execution time since the data context may have already changed.
      var newControl = ConnectionPropertiesView.FindName("txtName");
      // Focus needs IInputElement and SelectAll needs TextBoxBase. FindName returns null when
      // nothing is named txtName, which fails both tests.
      if (!(newControl is IInputElement) || !(newControl is System.Windows.Controls.Primitives.TextBoxBase))
      {
        throw new InvalidProgramException("Cannot find element named txtName.");
      }

      // Set the focus to our control and select all text.
      Keyboard.Focus(newControl as IInputElement);
      (newControl as System.Windows.Controls.Primitives.TextBoxBase).SelectAll();
    }

    /// <summary>
    /// Handle the case where our Active item has changed.
    /// </summary>
    private void OnConnectionsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Active")
      {
        // Scroll the the vm's active item into view.
        var viewModel = DataContext as ConnectionsViewModel;
        // Active can be null, so there is nothing to scroll to.
        if (viewModel.Active != null)
        {
          this.lvConnections.ScrollIntoView(viewModel.Active);
        }
      }
    }

    /// <summary>
    /// When the size of the list view changes, we need to adjust the column sizes so that the
    /// Connection Name column fills the list view without a scroll bar.  We have set the Name column's
    /// width to Auto and the Connection Name column set to * so that the Name shrinks to fit.
    /// </summary>
    private void OnConnectionsSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Assumes View is a GridView with at least two columns.
      var newWidth = this.lvConnections.ActualWidth - 12;
      var gridView = this.lvConnections.View as GridView;
      newWidth -= gridView.Columns[0].ActualWidth;
      newWidth = Math.Max(0, newWidth);
      gridView.Columns[1].Width = newWidth;
    }
  }
}
