using System;
using System.Collections.ObjectModel;
using System.Linq;
using ixrinia.Controls;
using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
  /// <summary>
  /// The view model with which the connections view binds to and operates upon.
  /// </summary>
  public class ConnectionsViewModel : DbItemCollectionViewModel<DbConnection, ConnectionViewModel>
  {
    #region Member Variables, Properties
    /// <summary>
    /// Manager used to create connections.
    /// </summary>
    private ConnectionManager ConnectionManager { get; set; }

    /// <summary>
    /// Accessor to the Hint Assistant, for showing message hints.
    /// </summary>
    private HintAssistant HintAssistant => HintAssistant.Current;

    #endregion

    #region Construction

    /// <summary>
    /// Constructor, uses the passed connection manager to initialize the base class.
    /// </summary>
    /// <param name="detailsPane">The details pane model</param>
    /// <param name="manager">A connection manager repository collection object.</param>
    public ConnectionsViewModel(IDetailsPaneViewModel detailsPane, ConnectionManager manager)
      : base(detailsPane, manager, model => new ConnectionViewModel(model, manager))
    {
      // The same manager also goes to the base class. This copy is kept for naming and creating
      // connections.
      ConnectionManager = manager;

      // Show hints
      if (Connections.Count == 0)
      {
        // The "create" hint only appears when the list starts empty.
        HintAssistant.Show("HintConnectionsNew");
      }
    }
    #endregion

    #region Inherited members

    /// <summary>
    /// Name property of the view model, implemented as abstract in the base class.
    /// </summary>
    public override string Title
    {
      get { return Resources.UIStrings.Connections; }
    }

    #endregion

    #region Public members

    /// <summary>
    /// Property for query window to bind to.  Exposes the Connections.
    /// </summary>
    public ReadOnlyCollection<ConnectionViewModel> Connections
    {
      get { return this.ViewModels; }
    }

    /// <summary>
    /// Property for query window to bind to.  Exposes the selection.
    /// </summary>
    public ObservableCollection<ConnectionViewModel> SelectedConnections
    {
      get { return this.SelectedViewModels; }
    }
    #endregion

    #region Protected and private methods
    /// <summary>
    /// Create a new connection item.  All we need to do is generate a unique name and tell the ConnectionManger to make
    /// a new connection, the rest is what the db item collection is all about. I.e., all the tab logic is handled for
    /// us by the ConnectionManager.
    /// </summary>
    protected override void New()
    {
      // Note: Get this before changing collection.
      var oldItemCount = Connections.Count;

      // CreateUniqueName makes repeated New commands give distinct names from the same base.
      var baseName = Utilities.StringResource.Load(Resources.Strings.MsgNewConnectionName);
      var name = ConnectionManager.CreateUniqueName(baseName);

      // Make the new connection, the ConnectionManger will handle all details so that Save etc
      // will work as expected.
      var newConnection = ConnectionManager.NewConnection(name, true);
      // Marks the connection as unsaved so it is included when saving.
      newConnection.IsChanged = true;

      // Set the active item.
      this.Active = this.ViewModels.FirstOrDefault(x => x.RepositoryItem.Equals(newConnection));

      // Need to do this last, priming the model to display Save as available.  
      // Can't do it in the base class because New needs to replace creating all the detail editors.
      this.ChangeState = EnumChanged.HasChanged;

      // Show new hints
      if (oldItemCount == 0)
      {
        // Shown only when this was the first connection, so the save hint follows the create hint
        // once.
        HintAssistant.Show("HintConnectionsSave");
      }
    }

    /// <summary>
    /// Overrides default Duplicate, taking care not to Duplicate if no Active.
    /// </summary>
    protected override void Duplicate()
    {
      // Active is dereferenced below, so return whenever CanDuplicate is false.
      if (!CanDuplicate)
      {
        return;
      }

      var srcConnection = Active.Connection;
      // The copy's name comes from the source name and is made unique, as New does.
      var newName = ConnectionManager.CreateUniqueName(srcConnection.Name);
      var newCommand = ConnectionManager.Duplicate(newName, srcConnection);
      // Same as New: unsaved, made active, then ChangeState set last so Save shows as available.
      newCommand.IsChanged = true;

      this.Active = Connections.FirstOrDefault(x => x.RepositoryItem.Equals(newCommand));
      this.ChangeState = EnumChanged.HasChanged;
    }

    /// <summary>
    /// Base handling runs first. The connect hint shows only when exactly one connection exists
    /// afterwards.
    /// </summary>
    protected override void OnSaved(object sender, EventArgs args)
    {
      base.OnSaved(sender, args);

      if (this.Connections.Count == 1)
      {
        HintAssistant.Show("HintConnectionsConnect");
      }
    }
    #endregion
  }
}
