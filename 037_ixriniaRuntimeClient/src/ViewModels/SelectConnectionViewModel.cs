/*
 * Runs the connection picker: it lists connections from the repository, tracks the selected one
 * and offers New, Delete, Duplicate, Connect, Save and Close commands. Edits to the selected
 * connection, reported by its property changes or by the collection's change callback, set
 * IsChanged, and Close then asks whether to save, discard or cancel. Selection is kept in step
 * with the collection in both directions, and repository sync of the connections table refreshes
 * the policy-driven visibility. Commands are built on first access, and each action calls
 * InvalidateRequerySuggested so WPF re-checks their enabled state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using ixrinia.Utilities;
using Communications = ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.License;
using ixrinia.Utilities.UI;
using ixrinia.Resources;
using ixrinia.RuntimeClient.Repository;

namespace ixrinia.RuntimeClient.ViewModels
{
	public class SelectConnectionViewModel : ViewModelBase, IWeakEventListener, IDisposable
	{
		public event ConnectionChosenEventHandler ConnectionChosen;
		private ConnectionViewModel m_SelectedConnection;
		private bool m_IsPropertiesVisible;
		/// <summary>
		/// Command fields stay null until their property is first read, then are reused.
		/// </summary>
		private DelegateCommand<CancelEventArgs> m_CloseCommand;
		private DelegateCommand m_NewCommand;
		private DelegateCommand m_DeleteCommand;
		private DelegateCommand m_DuplicateCommand;
		private DelegateCommand m_ConnectCommand;

		private IRepository Repository { get; }

		private IPolicyRules Policies { get; }

		private IModalDialogService ModalDialogService { get; }

		private ConnectionsCollectionViewModel InternalConnections { get; }

		public SelectConnectionViewModel(SidRepository repository, ISettings settings, ILicenseProvider licenseProvider, IModalDialogService modalDialogService)
		{
			this.Repository = repository;
			this.Policies = repository.Policies;
			this.ModalDialogService = modalDialogService;
			// Subscribed through a weak event manager, so the repository's event does not keep
			// this view model alive.
			WeakEventManager<IRepository, SyncRecordUpdatedEventArgs>.AddHandler(repository, nameof(IRepository.SyncRecordUpdated), OnRepositorySyncRecordUpdated);

			// Password caching is on for a designer license or when policy allows it; a missing
			// license or policy counts as false.
			bool passwordCachingEnabled = (licenseProvider.License?.IsDesignerLicense ?? false) || (Policies?.PasswordCacheFeature ?? false);

			// The callback sets IsChanged only for an Edit change; the && short-circuits, so any
			// other action leaves IsChanged as it is.
			this.InternalConnections = new ConnectionsCollectionViewModel(repository, (item, state) => state == ChangeAction.Edit && (this.IsChanged = true), modalDialogService, settings, passwordCachingEnabled);
			// An empty property name listens for every property of the collection; the events
			// reach ReceiveWeakEvent.
			PropertyChangedEventManager.AddListener(this.InternalConnections, this, string.Empty);
			// A read-only wrapper over the collection's own list, so it reflects later additions
			// and deletions.
			this.Connections = new ReadOnlyObservableCollection<ConnectionViewModel>(this.InternalConnections.ViewModels);
			// With an empty list nothing is selected and commands that need a selection stay
			// disabled.
			if (Connections.Count > 0)
				this.SelectedConnection = Connections[0];

			// Routes ApplicationCommands.Save to Save, enabled while CanSave is true.
			CommandSink.RegisterCommand(ApplicationCommands.Save, param => this.CanSave, param => this.Save());
		}

		public void Dispose()
		{
			this.InternalConnections.Dispose();
		}

		public ReadOnlyCollection<ConnectionViewModel> Connections
		{
			get;
		}

		public ConnectionViewModel SelectedConnection
		{
			get { return m_SelectedConnection; }
			set
			{
				// The equality check also stops the loop that would occur when setting the
				// collection's selection echoes back through ReceiveWeakEvent.
				if (value != m_SelectedConnection)
				{
					// The handler moves from the old selection to the new one, so only the
					// selected connection's edits mark the list as changed.
					if (InternalConnections.SelectedViewModel != null)
					{
						PropertyChangedEventManager.RemoveHandler(this.InternalConnections.SelectedViewModel, OnConnectionPropertyChanged, string.Empty);
					}

					// Stored before the collection's selection is updated, so the echoed selection
					// change finds this value already set and returns.
					m_SelectedConnection = value;
					InternalConnections.SelectedViewModel = value;

					if (InternalConnections.SelectedViewModel != null)
					{
						PropertyChangedEventManager.AddHandler(InternalConnections.SelectedViewModel, OnConnectionPropertyChanged, string.Empty);
					}

					this.OnPropertyChanged("SelectedConnection");
					this.OnPropertyChanged("IsConnectionSelected");
					this.OnPropertyChanged("IsLocalConnectionSelected");
					this.OnPropertyChanged("CanConnectToolTip");
					// The properties panel is only for local connections, so choosing a shared
					// one, or none, hides it.
					if (!this.IsLocalConnectionSelected)
					{
						this.IsPropertiesVisible = false;
					}
				}
			}
		}

		public bool IsChanged
		{
			get; set;
		}

		public bool IsConnectionSelected
		{
			get { return SelectedConnection != null; }
		}

		public bool IsLocalConnectionSelected
		{
			// No selection reads as false.
			get { return SelectedConnection?.Local ?? false; }
		}

		public bool IsPropertiesVisible
		{
			get { return this.m_IsPropertiesVisible; }
			set { SetProperty(ref m_IsPropertiesVisible, value, "IsPropertiesVisible"); }
		}

		public virtual bool IsConnectButtonDefault
		{
			get { return true; }
		}

		public virtual Visibility CloseButtonVisibility
		{
			get { return Visibility.Visible; }
		}

		public bool IsUserAllowedToEditConnections
		{
			// With no policy object, editing is allowed.
			get { return this.Policies?.ConnectionsFeature ?? true; }
		}

		public Visibility ConnectionsFeatureVisibility
		{
			get
			{
				if (!this.IsUserAllowedToEditConnections)
					return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		public Visibility ConnectionsFeatureHiddenVisibility
		{
			get
			{
				// Visible only when editing is not allowed and the running product type is
				// RuntimeHidden; otherwise collapsed.
				if (!this.IsUserAllowedToEditConnections && LicenseSingleton.License.ExecutingProductType == ProductType.RuntimeHidden)
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		public bool IsUserAllowedToSeeInternetAddresses
		{
			// With no policy object, internet addresses are not shown.
			get { return this.Policies?.InternetAddressesFeature ?? false; }
		}

		public ICommand CloseCommand
		{
			get { return m_CloseCommand ?? (m_CloseCommand = new DelegateCommand<CancelEventArgs>(this.Close, args => CanClose)); }
		}

		private bool CanClose
		{
			get { return true; }
		}

		/// <summary>
		/// Returns false to keep the picker open, true when it may close.
		/// </summary>
		public virtual bool Close()
		{
			if (this.IsChanged)
			{
				// Don't Save is always offered; Save only when no connection has validation
				// errors.
				EnabledButtons enabledButtons = EnabledButtons.DontSave;
				if (!Connections.Any(connection => connection.Errors.Any()))
				{
					enabledButtons |= EnabledButtons.Save;
				}

				var saveDialogViewModel = new SaveDialogViewModel(enabledButtons);
				var result = ModalDialogService.ShowDialog(saveDialogViewModel);
				// A dialog closed without a true result counts as cancel.
				if (result != true)
					return false;

				switch (saveDialogViewModel.SaveDialogResult)
				{
					case SaveDialogResult.DontSave:
						// Discarding reloads the collection, so unsaved edits are dropped.
						this.InternalConnections.Reload();
						break;

					case SaveDialogResult.Save:
						this.Save();
						break;

					case SaveDialogResult.Cancel:
						return false;
				}

				// Reached after Save or Don't Save, so the next Close does not prompt again.
				this.IsChanged = false;
			}

			if (this.IsPropertiesVisible)
			{
				this.IsPropertiesVisible = false;
			}

			return true;
		}

		#region Save Command

		/// <summary>
		/// Lets a closing event be cancelled when Close refuses, for example on Cancel in the save
		/// prompt.
		/// </summary>
		private void Close(CancelEventArgs args)
		{
			args.Cancel = !Close();
		}

		public bool CanSave
		{
			get
			{
				// Enabled only with unsaved changes, permission to edit and no connection in
				// error.
				if (!this.IsChanged)
					return false;

				if (!this.IsUserAllowedToEditConnections)
					return false;

				return !this.Connections.Any(connection => connection.Errors.Any());
			}
		}

		public void Save()
		{
			InternalConnections.SaveItems();
			IsChanged = false;
			// Asks WPF to re-check command states now that IsChanged is false.
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion

		#region New Command

		public ICommand NewCommand
		{
			get { return m_NewCommand ?? (m_NewCommand = new DelegateCommand(param => this.New(), param => this.CanNew)); }
		}

		private bool CanNew
		{
			// Also needs a non-blank local file name, since new connections are local by default.
			get { return InternalConnections.CanNew && !String.IsNullOrWhiteSpace(this.Repository.LocalFileName); }
		}

		public void New()
		{
			InternalConnections.New();
			// Opens the properties panel for the new item and marks the list changed.
			this.IsPropertiesVisible = true;
			this.IsChanged = true;
			CommandManager.InvalidateRequerySuggested();
		}
		#endregion

		#region Delete Command

		public ICommand DeleteCommand
		{
			get { return m_DeleteCommand ?? (m_DeleteCommand = new DelegateCommand(param => this.Delete(), param => this.CanDelete)); }
		}

		private bool CanDelete
		{
			// Only local connections can be deleted.
			get { return InternalConnections.CanDelete && this.IsLocalConnectionSelected; }
		}

		public void Delete()
		{
			InternalConnections.Delete();
			CommandManager.InvalidateRequerySuggested();
		}
		#endregion

		#region Duplicate Command

		public ICommand DuplicateCommand
		{
			get { return m_DuplicateCommand ?? (m_DuplicateCommand = new DelegateCommand(param => this.Duplicate(), param => this.CanDuplicate)); }
		}

		private bool CanDuplicate
		{
			// Only a local connection can be duplicated; the copy then gets a unique name.
			get { return InternalConnections.CanDuplicate && this.IsLocalConnectionSelected; }
		}

		public void Duplicate()
		{
			InternalConnections.Duplicate();
			this.IsPropertiesVisible = true;
			this.IsChanged = true;
			CommandManager.InvalidateRequerySuggested();
		}
		#endregion

		#region Connect Command

		public ICommand ConnectCommand
		{
			get { return m_ConnectCommand ?? (m_ConnectCommand = new DelegateCommand(param => this.Connect(), param => this.CanConnect)); }
		}

		private bool CanConnect
		{
			// Any connection with errors blocks connecting; IsSupported is only read when
			// something is selected, thanks to the && order.
			get { return Connections.Any(connection => connection.Errors.Any()) == false && IsConnectionSelected && SelectedConnection.IsSupported; }
		}

		public string CanConnectToolTip
		{
			get
			{
				if (this.IsConnectionSelected)
				{
					// The printer check comes first, so a printer connection always gets the
					// printer tooltip.
					if (SelectedConnection.Connection.IsPrinterDevice)
					{
						return UIStrings.ConnectPrinterDisabledToolTip;
					}
					else if (SelectedConnection.Connection.DeviceType == Communications.ConnectionDevices.FTPDevice)
					{
						return UIStrings.ConnectFtpDisabledToolTip;
					}
				}

				return "blah";
			}
		}

		public virtual void Connect()
		{
			// Does nothing when no one is listening or nothing is selected.
			if (ConnectionChosen != null && this.SelectedConnection != null)
				ConnectionChosen(SelectedConnection.Connection);
		}
		#endregion

		#region Events
		private void OnConnectionPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// A null or empty property name is ignored; only a named property change marks the
			// list as changed.
			if (!string.IsNullOrEmpty(args.PropertyName))
				this.IsChanged = true;
		}

		private void OnRepositorySyncRecordUpdated(object sender, SyncRecordUpdatedEventArgs args)
		{
			// Only syncs of the connections table matter; the policy-based visibility is re-read
			// and the panel is hidden if editing is no longer allowed.
			if (args.TableID == DbTableID.Connections)
			{
				this.OnPropertyChanged(nameof(this.ConnectionsFeatureVisibility));
				this.OnPropertyChanged(nameof(this.ConnectionsFeatureHiddenVisibility));

				if (!this.IsUserAllowedToEditConnections)
				{
					this.IsPropertiesVisible = false;
				}
			}
		}
		#endregion

		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
		{
			// Mirrors the collection's own selection into SelectedConnection, for example after
			// New, Duplicate or Delete changes it.
			if (sender == this.InternalConnections && args is PropertyChangedEventArgs propertyChangedEventArgs)
			{
				if (propertyChangedEventArgs.PropertyName == nameof(this.InternalConnections.SelectedViewModel))
				{
					this.SelectedConnection = this.InternalConnections.SelectedViewModel;
				}
			}

			// Returns true for every event, so the weak event manager treats every event as
			// handled.
			return true;
		}
	}
}
