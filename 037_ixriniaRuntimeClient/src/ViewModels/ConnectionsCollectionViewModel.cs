/*
 * Keeps the list of connection view models for the connection picker, built from a paired view of
 * the repository's shared and local connection lists. A read-only projection maps each view model
 * back to its Connection, and that projection supplies the existing names used to keep new and
 * duplicated connections unique. New items are local unless CreateNewLocalConnections is turned
 * off, and every converted view model gets the password-editing setting passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient.Repository;
using ixrinia.Utilities;
using Communications = ixrinia.Communications;
using ixrinia.Resources;
using ChangedDelegate = ixrinia.RuntimeClient.Repository.RepositoryItemViewModelBase<ixrinia.Repository.RepositoryPairedItem<ixrinia.Communications.Connection>>.ChangedDelegate;

namespace ixrinia.RuntimeClient.ViewModels
{
	public class ConnectionsCollectionViewModel : RepositoryPairedItemCollectionViewModel<Connection, ConnectionViewModel>
	{
		public ConnectionsCollectionViewModel(SidRepository sidRepository, ChangedDelegate onItemChanged, IModalDialogService modalDialogService, ISettings settings, bool passwordCachingEnabled)
			: base(new RepositoryPairedItemView<Communications.Connection>(sidRepository.SharedConnectionsView, sidRepository.LocalConnectionsView), onItemChanged, modalDialogService, settings, false)
        {
			PasswordCachingEnabled = passwordCachingEnabled;

			// A live projection over ViewModels, so it follows additions and removals without
			// being rebuilt.
			this.Connections = new ReadOnlyObservableCastCollection<ConnectionViewModel, Communications.Connection>(this.ViewModels, (viewModel) => viewModel.Connection);

			// Runs after Connections and PasswordCachingEnabled are set, so anything it builds can
			// use both.
			this.Initialise();
		}

		private IEnumerable<Communications.Connection> Connections { get; }

		/// <summary>
		/// Defaults to true, so CreateNew marks new connections as local unless a caller turns this
		/// off.
		/// </summary>
		public bool CreateNewLocalConnections { get; set; } = true;

		private bool PasswordCachingEnabled { get; }

		public void Reload()
		{
			// The selection is cleared first so it does not keep view models that Initialise
			// replaces.
			base.SelectedViewModels.Clear();
			this.Initialise();
		}

		protected override ConnectionViewModel Convert(RepositoryPairedItem<Communications.Connection> model, ChangedDelegate onChanged)
		{
			// The nested initializer sets PasswordEditingEnabled on the view model's existing
			// Properties object rather than replacing that object.
			return new ConnectionViewModel(model, this.Connections, onChanged)
			{
				Properties = {PasswordEditingEnabled = PasswordCachingEnabled}
			};
		}

		protected override Communications.Connection CreateNewModel()
		{
			var defaultName = StringResource.Load(Strings.ConnectionDefaultName);
			// The default name is taken from resources and made unique against the current names,
			// adding a number through the " ({0})" format when it is already taken.
			var uniqueName = UniqueNameGenerator.NextUniqueName(Connections.Select(connection => connection.Name), defaultName, " ({0})");

			return new Connection()
			{
				Name = uniqueName,
			};
		}

		protected override RepositoryPairedItem<Communications.Connection> CreateNew()
		{
			var model = CreateNewModel();
			// Wraps the new connection in a paired item whose IsLocal comes from
			// CreateNewLocalConnections.
			return new RepositoryPairedItem<Communications.Connection>(model)
			{
				IsLocal = this.CreateNewLocalConnections
			};
		}

		protected override RepositoryPairedItem<Communications.Connection> CreateDuplicate(RepositoryPairedItem<Communications.Connection> originalModel)
		{
			var newModel = base.CreateDuplicate(originalModel);
			// The copy from the base class gets a unique name built from the original's name, so a
			// duplicate never shares a name with an existing connection.
			newModel.Item.Name = UniqueNameGenerator.NextUniqueName(this.Connections.Select(connection => connection.Name), originalModel.Item.Name, " ({0})");
			return newModel;
		}
	}
}
