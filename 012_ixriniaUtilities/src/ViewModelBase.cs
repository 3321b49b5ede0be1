/*
 * Base for view models that wrap a model. Binding listens to the model's PropertyChanged through
 * PropertyChangedEventManager and, when the model is an IDataValidator, subscribes weakly to its
 * ValidationOccurred. Assigning Model unbinds the old model before binding the new one. Validate
 * refills a private error dictionary through InnerValidate, which by default copies the model
 * validator's errors. Errors merges these with the model's current errors. A model property change
 * triggers Validate when the view model has a matching writable or enumerable property. Command
 * queries are forwarded to the CommandSink. The non-generic ViewModelBase passes a null model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace ixrinia.Utilities
{
	public abstract class ViewModelBase<TModel> : ObservableObject<TModel>, IDataValidator, ICommandSink, IWeakEventListener where TModel : class
	{
		/// <summary>
		/// Set only while the bound model implements IDataValidator, and cleared again by
		/// UnbindModel.
		/// </summary>
		private IDataValidator ModelDataValidator { get; set; }

		protected override TModel Model
		{
			get { return base.Model; }
			set
			{
				// Unbinding first detaches the listeners from the outgoing model before the base
				// setter replaces it.
				UnbindModel();
				base.Model = value;
				BindModel();
			}
		}

		[XmlIgnore]
		public CommandSink CommandSink { get; } = new CommandSink();

		private readonly Dictionary<String, String> m_Errors = new Dictionary<String, String>();

		protected ViewModelBase(TModel model) : base(model)
		{
			BindModel();
		}

		[XmlIgnore]
		public virtual String DisplayName { get; protected set; }


		/// <summary>
		/// MvvmObservableCollection calls this on a Replace to swap the model in place without
		/// replacing the view model.
		/// </summary>
		internal void SetModel(TModel model)
		{
			Model = model;
		}

		#region IDataValidator Members

		public virtual IDictionary<String, String> Errors
		{
			get
			{
				// A new dictionary is built on each read. Model errors are copied last, so they
				// overwrite view model errors under the same key.
				var errorDictionary = new Dictionary<String, String>();

				m_Errors.ForEach(nameValuePair => { errorDictionary[nameValuePair.Key] = nameValuePair.Value; });

				if (ModelDataValidator != null)
				{
					ModelDataValidator.Errors.ForEach(nameValuePair => { errorDictionary[nameValuePair.Key] = nameValuePair.Value; });
				}

				return errorDictionary;
			}
		}

		/// <summary>
		/// The dictionary is cleared and refilled. The event is raised whether or not errors
		/// remain, and the result is true only when none remain.
		/// </summary>
		public virtual Boolean Validate()
		{
			m_Errors.Clear();
			InnerValidate(m_Errors);
			OnValidationOccurred(new ValidationArgs(m_Errors));
			return m_Errors.Count == 0;
		}

		protected virtual void InnerValidate(IDictionary<String, String> errors)
		{
			// Running the model's Validate also refreshes its Errors before they are copied.
			if (ModelDataValidator != null && !ModelDataValidator.Validate())
			{
				errors.AddRange(ModelDataValidator.Errors);
			}
        }

		protected virtual void OnValidationOccurred(ValidationArgs validationArgs)
		{
			// Copying the handler to a local first means a handler removed after the null check is
			// still not null when called.
			var onValidationOccurred = ValidationOccurred;
			if(onValidationOccurred != null)
				onValidationOccurred(this, validationArgs);
		}

		public event EventHandler<ValidationArgs> ValidationOccurred;

		#endregion

		#region ICommandSink Members

		public Boolean CanExecuteCommand(ICommand command, Object parameter, out Boolean handled)
		{
			return CommandSink.CanExecuteCommand(command, parameter, out handled);
		}

		public void ExecuteCommand(ICommand command, Object parameter, out Boolean handled)
		{
			CommandSink.ExecuteCommand(command, parameter, out handled);
		}

		#endregion

		#region IWeakEventListener Members

		public virtual Boolean ReceiveWeakEvent(Type managerType, Object sender, EventArgs args)
		{
			// Events from an earlier model that is no longer bound are ignored.
			if (Object.Equals(sender, Model))
			{
				OnModelPropertyChanged(sender, args as PropertyChangedEventArgs);
			}
			return true;
		}

		protected virtual void OnModelPropertyChanged(Object sender, PropertyChangedEventArgs args)
		{
			// An empty or null name means all model properties changed, which is relayed as a
			// single empty-name notification.
			if (String.IsNullOrEmpty(args.PropertyName))
			{
				OnPropertyChanged(String.Empty);
			}
			else
			{
				CheckForValidation(args.PropertyName);
			}
		}

		#endregion

		#region Helpers

		protected virtual void CheckForValidation(String propertyName)
		{
			// Looks up a public property with the same name on the runtime view model type. A
			// writable match triggers Validate. A read-only match triggers it only if its type
			// implements IEnumerable, which includes String.
			var propertyInfo = this.GetType().GetProperty(propertyName);
			if (propertyInfo != null)
			{
				if (propertyInfo.CanWrite)
				{
					Validate();
				}
				else
				{
					var interfaces = propertyInfo.PropertyType.GetInterfaces();
					if (interfaces.Any(typeof(IEnumerable).Equals))
					{
						Validate();
					}
				}
			}
		}

		#region Overrides of ViewModelBase

		/// <summary>
		/// Empty hook called for the model's ValidationOccurred events; subclasses override it to
		/// react.
		/// </summary>
		protected virtual void OnModelValidationChanged(Object sender, ValidationArgs args)
		{
			
		}

		protected void UnbindModel()
		{
			//  Stop watching the model for changes
			var model = this.Model as INotifyPropertyChanged;
			if (model != null)
			{
				// String.Empty matches the name used in AddListener, so the subscription for all
				// property names is removed.
				PropertyChangedEventManager.RemoveListener(model, this, String.Empty);
			}
			//  Stop watching the model's validation events
			if (ModelDataValidator != null)
			{
				WeakEventManager<IDataValidator, ValidationArgs>.RemoveHandler(ModelDataValidator, "ValidationOccurred", OnModelValidationChanged);
				ModelDataValidator = null;
			}
		}

		protected void BindModel()
		{
			//  Watch the model for changes
			var model = this.Model as INotifyPropertyChanged;
			if (model != null)
			{
				PropertyChangedEventManager.AddListener(model, this, String.Empty);
			}
			//  Watch the model's validation events
			var modelDataValidator = this.Model as IDataValidator;
			if (modelDataValidator != null)
			{
				ModelDataValidator = modelDataValidator;
				WeakEventManager<IDataValidator, ValidationArgs>.AddHandler(modelDataValidator, "ValidationOccurred", OnModelValidationChanged);
			}
		}

		#endregion

		#endregion
	}

	public abstract class ViewModelBase : ViewModelBase<Object>
	{
		/// <summary>
		/// A null model implements nothing, so BindModel subscribes to nothing.
		/// </summary>
		protected ViewModelBase() : base(null)
		{
			System.Linq.Expressions.Expression.Empty();
		}

		private Object Model { get; }
	}
}
