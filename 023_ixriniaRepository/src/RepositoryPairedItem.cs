using System;
using System.Collections.Generic;
using System.Windows;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	/// <summary>
	/// Wraps one model with the flag that says which store owns it; the view routes every operation
	/// by IsLocal, so it must be set before the item is passed on.
	/// </summary>
	public sealed class RepositoryPairedItem<TModel> : ICopyable, IEquatable<RepositoryPairedItem<TModel>>, IDataValidator where TModel : class, ICopyable, IEquatable<TModel>
	{
		#region Properties
		/// <summary>
		/// Gets data item Key.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// Gets or sets whether item is local or not.
		/// </summary>
		public bool IsLocal { get; set; }

		/// <summary>
		/// Gets data item.
		/// </summary>
		public TModel Item { get; }
		#endregion

		#region Constructors
		public RepositoryPairedItem(TModel item)
		{
			Item = item;
			if(Item is IDataValidator validator)
			{
				// The weak subscription lets the model be collected without this wrapper
				// unsubscribing; a plain += would keep the wrapper alive as long as the model.
				validator.ValidationOccurred += WeakEventHandler.Wrap<EventHandler<ValidationArgs>>(OnModelValidationChanged, handler => validator.ValidationOccurred -= handler);
			}
		}
		#endregion

		#region IClonable interface
		/// <summary>
		/// Copies data from item to current instance.
		/// </summary>
		/// <param name="item"></param>
		public void CopyFrom(ICopyable item)
		{
			// A bare model copies only its data and leaves IsLocal as it is; any other source type
			// is ignored silently.
			if(item is TModel model)
			{
				Item.CopyFrom(model);
				return;
			}

			// Copying from another wrapper also moves IsLocal, which changes which store later
			// calls are sent to.
			if(item is RepositoryPairedItem<TModel> other)
			{
				IsLocal = other.IsLocal;
				Item.CopyFrom(other.Item);
				return;
			}
		}
		#endregion

		#region IEquatable<RepositoryPairedItem<TModel>> interface
		public bool Equals(RepositoryPairedItem<TModel> repositoryPairedItem)
		{
			if(repositoryPairedItem == null)
			{
				return false;
			}

			// Two items with the same key and data are still unequal when they come from different
			// stores.
			return IsLocal == repositoryPairedItem.IsLocal && string.CompareOrdinal(Key, repositoryPairedItem.Key) == 0 && Item.Equals(repositoryPairedItem.Item);
		}
		#endregion

		#region Public object methods
		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			return Item.ToString();
		}
		#endregion

		#region IDataValidator interface
		/// <summary>
		/// Contains any validation error items are mapped by property name.
		/// </summary>
		public IDictionary<string, string> Errors
		{
			get
			{
				if(Item is IDataValidator validator)
				{
					return validator.Errors;
				}
				// A model without validation reports no errors, matching Validate returning true
				// for it.
				return new Dictionary<string, string>();
			}
		}

		/// <summary>
		/// Validates this object.
		/// </summary>
		/// <returns>true if valid else false.</returns>
		public bool Validate()
		{
			if(Item is IDataValidator validator)
			{
				return validator.Validate();
			}
			return true;
		}

		private void OnModelValidationChanged(object sender, ValidationArgs e)
		{
			ValidationOccurred?.Invoke(this, e);
		}

		/// <summary>
		/// Occurs whenever item validity has changed.
		/// </summary>
		public event EventHandler<ValidationArgs> ValidationOccurred;
		#endregion
	}
}
