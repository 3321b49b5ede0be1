using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Resources;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.Repository
{
	/// <summary>
	/// A recorded transaction stored as one item: the steps (forms met on the way) with their
	/// paths, and how the transaction starts, connects and ends. Like a web service it is stored
	/// as its XML form in UTF-16 with a trailing NUL, and the same &lt;Transaction&gt; element is
	/// used for export, import and the clipboard.
	/// </summary>
	public class Transaction : DbItem, ITransaction, ICopyable, ICloneable
	{
		private ObservableCollection<TransactionStep> m_Steps = new ObservableCollection<TransactionStep>();
		private ReadOnlyObservableCollection<TransactionStep> m_ReadOnlySteps;

		public Transaction()
		{
		}

		public Transaction(DbTable table)
			: base(table)
		{
		}

		public event EventHandler<NameValidationArgs> NameValidation;

		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		/// <summary>
		/// The form of the first step; the recorder sets it when the transaction is saved.
		/// </summary>
		public string StartForm { get; set; } = "";
		/// <summary>
		/// When set, the transaction is also offered as a web service of this name.
		/// </summary>
		public string WebServiceName { get; set; } = "";

		public string OnStart { get; set; } = "";
		public string OnFinish { get; set; } = "";
		public string OnAbort { get; set; } = "";

		public string Connection { get; set; } = "";
		public bool DoesConnect { get; set; }
		public bool DoesDisconnect { get; set; }
		public bool AlwaysReconnect { get; set; }

		public DateTime DateCreated { get; set; } = DateTime.Now;
		public DateTime DateModified { get; set; } = DateTime.Now;

		public ReadOnlyObservableCollection<TransactionStep> Steps
			=> m_ReadOnlySteps ?? (m_ReadOnlySteps = new ReadOnlyObservableCollection<TransactionStep>(m_Steps));

		IReadOnlyList<TransactionStep> ITransaction.Steps => Steps;

		/// <summary>
		/// The names of the input fields of every path, first use first, each name once.
		/// </summary>
		public string[] InputFieldNames => FieldNames(TransactionChange.ChangeTypes.InputField);

		/// <summary>
		/// The names of the output fields of every path, first use first, each name once.
		/// </summary>
		public string[] OutputFieldNames => FieldNames(TransactionChange.ChangeTypes.OutputField);

		private string[] FieldNames(TransactionChange.ChangeTypes type)
		{
			return m_Steps.SelectMany(step => step.Paths)
				.SelectMany(path => path.Changes)
				.Where(change => change.Type == type && !string.IsNullOrEmpty(change.Name))
				.Select(change => change.Name)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray();
		}

		#region Steps

		public TransactionStep AddStep(TransactionStep.EnumType type = TransactionStep.EnumType.Normal)
		{
			return AddStep(new TransactionStep(this, type));
		}

		public TransactionStep AddStep(XElement stepElement)
		{
			return AddStep(new TransactionStep(this, stepElement));
		}

		/// <summary>
		/// A step of another transaction is copied, so two transactions never share a step.
		/// </summary>
		public TransactionStep AddStep(TransactionStep step)
		{
			if (!ReferenceEquals(step.Owner, this))
				step = step.Clone(this);
			m_Steps.Add(step);
			return step;
		}

		public bool RemoveStep(TransactionStep step)
		{
			return m_Steps.Remove(step);
		}

		public bool RemoveStep(int index)
		{
			if (index < 0 || index >= m_Steps.Count)
				return false;
			m_Steps.RemoveAt(index);
			return true;
		}

		public void MoveStep(TransactionStep step, int newIndex)
		{
			int oldIndex = m_Steps.IndexOf(step);
			if (oldIndex < 0 || newIndex < 0 || newIndex >= m_Steps.Count || newIndex == oldIndex)
				return;
			m_Steps.Move(oldIndex, newIndex);
		}

		/// <summary>
		/// Step names match regardless of case; null when there is no such step.
		/// </summary>
		public TransactionStep FindStep(string name)
		{
			return m_Steps.FirstOrDefault(step => string.Compare(step.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		#endregion

		#region XML

		public XElement ToXElement()
		{
			var element = new XElement("Transaction",
				new XAttribute("name", Name ?? ""),
				new XAttribute("description", Description ?? ""),
				new XAttribute("startForm", StartForm ?? ""),
				new XAttribute("webService", WebServiceName ?? ""),
				new XAttribute("onStart", OnStart ?? ""),
				new XAttribute("onFinish", OnFinish ?? ""),
				new XAttribute("onAbort", OnAbort ?? ""),
				new XElement("Connection",
					new XAttribute("name", Connection ?? ""),
					new XAttribute("connect", DoesConnect),
					new XAttribute("disconnect", DoesDisconnect),
					new XAttribute("alwaysReconnect", AlwaysReconnect)),
				new XElement("Created", new XAttribute("date", DateCreated.ToString("o", CultureInfo.InvariantCulture))),
				new XElement("Modified", new XAttribute("date", DateModified.ToString("o", CultureInfo.InvariantCulture))));

			var steps = new XElement("Steps");
			foreach (var step in m_Steps)
				steps.Add(step.ToXElement());
			element.Add(steps);
			return element;
		}

		/// <summary>
		/// Replaces everything but the key with the contents of a &lt;Transaction&gt; element.
		/// Missing attributes read as empty or false.
		/// </summary>
		public void Load(XElement element)
		{
			if (element.Name != "Transaction")
				throw new XmlException("Expecting <Transaction> XML element");

			Name = (string)element.Attribute("name") ?? "";
			Description = (string)element.Attribute("description") ?? "";
			StartForm = (string)element.Attribute("startForm") ?? "";
			WebServiceName = (string)element.Attribute("webService") ?? "";
			OnStart = (string)element.Attribute("onStart") ?? "";
			OnFinish = (string)element.Attribute("onFinish") ?? "";
			OnAbort = (string)element.Attribute("onAbort") ?? "";

			var connection = element.Element("Connection");
			Connection = (string)connection?.Attribute("name") ?? "";
			DoesConnect = (bool?)connection?.Attribute("connect") ?? false;
			DoesDisconnect = (bool?)connection?.Attribute("disconnect") ?? false;
			AlwaysReconnect = (bool?)connection?.Attribute("alwaysReconnect") ?? false;

			DateCreated = ReadDate(element.Element("Created"), DateCreated);
			DateModified = ReadDate(element.Element("Modified"), DateModified);

			m_Steps.Clear();
			var steps = element.Element("Steps");
			if (steps != null)
			{
				foreach (var stepElement in steps.Elements("Step"))
					m_Steps.Add(new TransactionStep(this, stepElement));
			}
		}

		private static DateTime ReadDate(XElement element, DateTime defaultValue)
		{
			var text = (string)element?.Attribute("date");
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date : defaultValue;
		}

		#endregion

		#region DbItem

		public override byte[] Serialize()
		{
			return Encoding.Unicode.GetBytes(ToXElement().ToString(SaveOptions.DisableFormatting) + "\0");
		}

		protected override void InternalDeserialize(byte[] definition)
		{
			Deserializing = true;
			try
			{
				Load(XElement.Parse(Encoding.Unicode.GetString(definition).Trim('\0')));
			}
			finally
			{
				Deserializing = false;
			}
		}

		#endregion

		#region Copy

		void ICopyable.CopyFrom(ICopyable item)
		{
			CopyFrom((Transaction)item);
		}

		/// <summary>
		/// Copies everything but the key and table; the steps are copied, not shared.
		/// </summary>
		public void CopyFrom(Transaction item)
		{
			Name = item.Name;
			Description = item.Description;
			StartForm = item.StartForm;
			WebServiceName = item.WebServiceName;
			OnStart = item.OnStart;
			OnFinish = item.OnFinish;
			OnAbort = item.OnAbort;
			Connection = item.Connection;
			DoesConnect = item.DoesConnect;
			DoesDisconnect = item.DoesDisconnect;
			AlwaysReconnect = item.AlwaysReconnect;
			DateCreated = item.DateCreated;
			DateModified = item.DateModified;

			m_Steps.Clear();
			foreach (var step in item.m_Steps)
				m_Steps.Add(step.Clone(this));
		}

		public object Clone()
		{
			var clone = new Transaction { DbTable = DbTable, Key = Key };
			clone.CopyFrom(this);
			return clone;
		}

		#endregion

		protected override void InnerValidate()
		{
			base.InnerValidate();

			if (!ixrinia.Utilities.Validate.IsValidName(Name))
			{
				Errors["Name"] = UIStrings.NameIsinvalidOrAlreadyUsed;
			}
			else if (NameValidation != null)
			{
				var args = new NameValidationArgs(Name);
				NameValidation(this, args);
				if (!args.Accepted)
					Errors["Name"] = UIStrings.NameIsinvalidOrAlreadyUsed;
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
