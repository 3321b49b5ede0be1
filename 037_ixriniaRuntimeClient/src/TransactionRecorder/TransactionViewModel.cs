using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Designer;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// The root of the transaction tree: the transaction, its connect item, its steps (one per
	/// host screen, with the paths leaving it and the field changes on them) and its disconnect
	/// item. Recording adds steps from screens and changes from fields.
	/// </summary>
	public class TransactionViewModel : TransactionItemViewModelBase
	{
		private readonly TransactionConnectViewModel m_ConnectItem;
		private readonly TransactionDisconnectViewModel m_DisconnectItem;

		public TransactionViewModel(Transaction transaction, IRepository repository, IDisplayManager displayManager)
			: base(transaction)
		{
			Repository = repository;
			DisplayManager = displayManager;
			m_ConnectItem = new TransactionConnectViewModel(this, transaction);
			m_DisconnectItem = new TransactionDisconnectViewModel(this);
			InternalSteps = new MvvmObservableCollection<TransactionStep, TransactionStepViewModel>(transaction.Steps,
				step => new TransactionStepViewModel(this, step, repository, OnChanged));
			RefreshItems();
		}

		public Transaction Transaction => (Transaction)Model;

		public IRepository Repository { get; }

		public IDisplayManager DisplayManager { get; }

		public ReadOnlyObservableCollection<TransactionStepViewModel> Steps => InternalSteps;

		private MvvmObservableCollection<TransactionStep, TransactionStepViewModel> InternalSteps { get; }

		/// <summary>
		/// The rows under the transaction: connect (when it connects), the steps, disconnect (when
		/// it disconnects).
		/// </summary>
		public ObservableCollection<TransactionItemViewModelBase> Items { get; } = new ObservableCollection<TransactionItemViewModelBase>();

		public string Name => Transaction.Name;

		public bool DoesConnect
		{
			get => Transaction.DoesConnect;
			set
			{
				if (Transaction.DoesConnect != value)
				{
					Transaction.DoesConnect = value;
					OnChanged();
					RefreshItems();
				}
			}
		}

		public bool DoesDisconnect
		{
			get => Transaction.DoesDisconnect;
			set
			{
				if (Transaction.DoesDisconnect != value)
				{
					Transaction.DoesDisconnect = value;
					OnChanged();
					RefreshItems();
				}
			}
		}

		public string Connection
		{
			get => Transaction.Connection;
			set
			{
				if (Transaction.Connection != value)
				{
					Transaction.Connection = value;
					OnChanged();
				}
			}
		}

		public override string ToolTip => FirstError ?? (string.IsNullOrEmpty(Transaction.Name) ? UIStrings.Transaction : Transaction.Name);

		public override bool IsValid => base.IsValid && Steps.All(step => step.IsValid) && (!DoesConnect || m_ConnectItem.IsValid);

		public override bool Validate()
		{
			var success = Steps.Aggregate(true, (valid, step) => step.Validate() && valid);
			if (DoesConnect)
			{
				success = m_ConnectItem.Validate() && success;
			}

			return base.Validate() && success;
		}

		public override void Validate(ValidateEventArgs args)
		{
			Steps.ForEach(step => step.Validate(args));
			if (DoesConnect)
			{
				m_ConnectItem.Validate(args);
			}

			base.Validate(args);
		}

		/// <summary>
		/// Adds a step for the active screen unless the last step already is that screen. Returns
		/// whether a step was added, and the step of the screen.
		/// </summary>
		public (bool added, TransactionStepViewModel step) AddActiveScreen()
		{
			var screen = DisplayManager?.ActiveScreen;
			if (screen == null)
			{
				return (false, Steps.LastOrDefault());
			}

			var last = Steps.LastOrDefault();
			var form = screen.ScreenID?.Name ?? string.Empty;
			if (last != null && !string.IsNullOrEmpty(form) && last.Step.Form == form)
			{
				return (false, last);
			}

			return (true, AddStep(screen));
		}

		/// <summary>
		/// Adds a step for the screen (its form and a first path).
		/// </summary>
		public TransactionStepViewModel AddStep(IScreen screen)
		{
			var form = screen?.ScreenID?.Name ?? string.Empty;
			var step = Transaction.AddStep();
			step.Name = UniqueStepName(step, form);
			step.Form = form;
			step.AddPath();
			return Added(step);
		}

		/// <summary>
		/// Adds an empty step; an empty name becomes the next free "StepN".
		/// </summary>
		public TransactionStepViewModel AddStep(string name)
		{
			var step = Transaction.AddStep();
			step.Name = UniqueStepName(step, name);
			step.AddPath();
			return Added(step);
		}

		/// <summary>
		/// Adds a step copied as XML (paste); a name already used gets a number.
		/// </summary>
		public TransactionStepViewModel AddStep(XElement stepElement)
		{
			var step = Transaction.AddStep(stepElement);
			step.Name = UniqueStepName(step, step.Name);

			return Added(step);
		}

		public void RemoveStep(TransactionStepViewModel step)
		{
			if (Transaction.RemoveStep(step.Step))
			{
				OnChanged();
				InternalSteps.Reset();
				RefreshItems();
			}
		}

		/// <summary>
		/// Records the field on the path: its change is found by field (or position) or added, and
		/// takes the field's name, position, type and value.
		/// </summary>
		public TransactionChangeViewModel AddChange(TransactionStepViewModel step, TransactionPathViewModel path, Field field, object state)
		{
			if (path == null || field == null)
			{
				return null;
			}

			var existing = path.Changes.FirstOrDefault(change => change.Change.FieldID == field.ID && field.ID != 0)
				?? (field.HostField != null ? path.Changes.FirstOrDefault(change => change.Change.Row == field.HostField.Row && change.Change.Column == field.HostField.Column) : null);
			if (existing == null)
			{
				path.AddChange();
				existing = path.Changes.LastOrDefault();
			}

			if (existing != null)
			{
				UpdateChange(existing, field, state);
			}

			return existing;
		}

		/// <summary>
		/// Adds a change copied as XML (paste) to the path.
		/// </summary>
		public TransactionChangeViewModel AddChange(TransactionStepViewModel step, TransactionPathViewModel path, XElement changeElement)
		{
			if (path == null)
			{
				return null;
			}

			path.AddChange(changeElement);
			OnChanged();
			return path.Changes.LastOrDefault();
		}

		/// <summary>
		/// Takes the field's current name, position, length and value into the change; a
		/// protected field is recorded as output, an input field as input.
		/// </summary>
		public void UpdateChange(TransactionChangeViewModel changeViewModel, Field field, object state)
		{
			var change = changeViewModel.Change;
			change.Name = field.Name;
			change.FieldID = field.ID;
			if (field.HostField != null)
			{
				change.Row = field.HostField.Row;
				change.Column = field.HostField.Column;
				change.Length = field.HostField.Length;
			}

			if (change.Type == TransactionChange.ChangeTypes.Unknown)
			{
				change.Type = field.IsProtected ? TransactionChange.ChangeTypes.OutputField : TransactionChange.ChangeTypes.InputField;
			}

			change.Value = field.HostText ?? string.Empty;
			changeViewModel.InternalTriggerPropertyChanged(string.Empty);
			OnChanged();
		}

		private TransactionStepViewModel Added(TransactionStep step)
		{
			OnChanged();
			InternalSteps.Reset();
			RefreshItems();
			return Steps.FirstOrDefault(viewModel => viewModel.Step == step);
		}

		/// <summary>
		/// The name if no other step has it, else the name (or "Step") with the first free number.
		/// </summary>
		private string UniqueStepName(TransactionStep newStep, string name)
		{
			var names = new HashSet<string>(Transaction.Steps.Where(step => step != newStep).Select(step => step.Name), StringComparer.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty(name) && !names.Contains(name))
			{
				return name;
			}

			var stem = string.IsNullOrEmpty(name) ? "Step" : name;
			int number = 1;
			while (names.Contains(stem + number))
			{
				number++;
			}

			return stem + number;
		}

		private void OnChanged()
		{
			Transaction.IsChanged = true;
			OnPropertyChanged(nameof(IsValid));
		}

		private void RefreshItems()
		{
			Items.Clear();
			if (DoesConnect)
			{
				Items.Add(m_ConnectItem);
			}

			foreach (var step in Steps)
			{
				Items.Add(step);
			}

			if (DoesDisconnect)
			{
				Items.Add(m_DisconnectItem);
			}
		}
	}
}
