using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.RuntimeClient.Repository;
using ixrinia.RuntimeClient.ViewModels;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
  /// <summary>
  /// The view model with which the connections view binds to and operates upon.
  /// </summary>
  /// <remarks>The connections are the repository's paired (shared and local) items, so the list, its selection,
  /// New, Duplicate, Delete and Save come from the runtime client's <see cref="ConnectionsCollectionViewModel"/>
  /// (the DbItem form, <see cref="DbConnection"/>, is no longer what the repository holds).</remarks>
  public class ConnectionsViewModel : DetailsViewModel
  {
    #region Member Variables, Properties
    /// <summary>
    /// The connections with their selection, read from and saved to the repository's connection views.
    /// </summary>
    private ConnectionsCollectionViewModel Collection { get; }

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
      : base(detailsPane)
    {
      // The manager is the solution repository's; the collection reads and saves the same connections through that
      // repository's shared and local views. New connections go to the shared one.
      Collection = new ConnectionsCollectionViewModel(ServiceProvider.Current.GetService<SidRepository>(), OnConnectionChanged,
        detailsPane.ModalDialogService, ServiceProvider.Current.GetService<ISettings>(), false) { CreateNewLocalConnections = false };
      Connections = new ReadOnlyObservableCollection<ConnectionViewModel>(Collection.ViewModels);
      Collection.PropertyChanged += (sender, args) =>
      {
        if (args.PropertyName == nameof(Collection.SelectedViewModel))
          OnPropertyChanged(nameof(Active));
      };

      CommandSink.RegisterCommand(ApplicationCommands.New, param => Collection.CanNew, param => New());
      CommandSink.RegisterCommand(RulesCommands.DuplicateCommand, param => CanDuplicate, param => Duplicate());
      CommandSink.RegisterCommand(ApplicationCommands.Delete, param => Collection.CanDelete, param => Collection.Delete());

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

    public override bool IsViewOfRepository
    {
      get { return true; }
    }

    /// <summary>
    /// Errors of the listed (not deleted) connections make the view invalid.
    /// </summary>
    public override bool Validate()
    {
      return base.Validate() && Connections.All(viewModel => viewModel.Errors.Count == 0);
    }

    /// <summary>
    /// Saves the changed and deleted connections, then releases their locks.
    /// </summary>
    protected override void InternalSave()
    {
      Collection.SaveItems();
      base.InternalSave();
    }

    /// <summary>
    /// Closing drops unsaved edits and releases the locks taken for them.
    /// </summary>
    public override void Close()
    {
      Collection.Dispose();
      base.Close();
    }

    #endregion

    #region Public members

    /// <summary>
    /// Property for query window to bind to.  Exposes the Connections.
    /// </summary>
    public ReadOnlyCollection<ConnectionViewModel> Connections { get; }

    /// <summary>
    /// Property for query window to bind to.  Exposes the selection.
    /// </summary>
    public ObservableCollection<ConnectionViewModel> SelectedConnections
    {
      get { return Collection.SelectedViewModels; }
    }

    /// <summary>
    /// The one selected connection, or null when none or several are selected.
    /// </summary>
    public ConnectionViewModel Active
    {
      get { return Collection.SelectedViewModel; }
      set { Collection.SelectedViewModel = value; }
    }
    #endregion

    #region Protected and private methods
    /// <summary>
    /// Create a new connection item.  All we need to do is generate a unique name and tell the collection to make
    /// a new connection, the rest is what the connections collection is all about.
    /// </summary>
    protected void New()
    {
      // Note: Get this before changing collection.
      var oldItemCount = Connections.Count;

      // A unique name makes repeated New commands give distinct names from the same base.
      var baseName = Utilities.StringResource.Load(Resources.Strings.MsgNewConnectionName);
      var name = Connections.Select(x => x.Name).NextUniqueName(baseName);

      // Make the new (shared) connection; the collection marks it unsaved, so it is included when saving,
      // and makes it the active item.
      var newConnection = Collection.New();
      newConnection.Properties.Name = name;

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
    protected void Duplicate()
    {
      // Active is dereferenced below, so return whenever CanDuplicate is false.
      if (!CanDuplicate)
      {
        return;
      }

      // The copy's name comes from the source name and is made unique, as New does.
      // Same as New: unsaved, made active, then ChangeState set last so Save shows as available.
      Collection.Duplicate();
      this.ChangeState = EnumChanged.HasChanged;
    }

    private bool CanDuplicate => Collection.CanDuplicate;

    /// <summary>
    /// An edit of a connection marks the view as changed (and lets the connection count as changed).
    /// </summary>
    private bool OnConnectionChanged(RepositoryItemViewModelBase<RepositoryPairedItem<Connection>> item, ChangeAction changeAction)
    {
      if (changeAction != ChangeAction.Edit)
        return false;
      this.ChangeState = EnumChanged.HasChanged;
      return true;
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
