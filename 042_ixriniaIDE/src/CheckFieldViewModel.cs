/*
 * Wraps one CheckValue for the editor. Each property reads the model directly, and a setter writes
 * only when the value differs. Model notifications come back through OnModelPropertyChanged, which
 * re-raises them under the same names before passing them to the base class. Locales are wrapped
 * on first use, and a change to them validates the whole item.
 */
using System.ComponentModel;
using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.Resources;

namespace ixrinia.IDE
{
	/// <summary>
	/// Main main class for the Check Fields view
	/// </summary>
	public class CheckFieldViewModel : DbItemViewModel<ixrinia.Repository.CheckValue>
	{
		#region Private data members

		private LocalesViewModel m_Locales;

		#endregion Private data members

		#region Public properties

		public ixrinia.Repository.CheckValue CheckValue { get; private set; }

		#endregion PUBLIC PROPERTIES

		#region Constructors

		public CheckFieldViewModel(ixrinia.Repository.CheckValue checkValue)
			: base(checkValue)
		{
			CheckValue = checkValue;
		}

		#endregion

		#region Public properties

		public string CheckedChoice
		{
			get
			{
				return CheckValue.CheckedChoice;
			}
			set
			{
				// No change event is raised here; the view learns of the new value only if the
				// model reports it through OnModelPropertyChanged.
				if (value != CheckedChoice)
				{
					CheckValue.CheckedChoice = value;
				}
			}
		}

		public string UncheckedChoice
		{
			get
			{
				return CheckValue.UncheckedChoice;
			}
			set
			{
				if (value != UncheckedChoice)
				{
					CheckValue.UncheckedChoice = value;
				}
			}
		}

		public bool DefaultForLocale
		{
			get
			{
				return CheckValue.DefaultForLocale;
			}
			set
			{
				if (value != DefaultForLocale)
				{
					CheckValue.DefaultForLocale = value;
				}
			}
		}

		public bool CaseSensitive
		{
			get
			{
				return CheckValue.CaseSensitive;
			}
			set
			{
				if (value != CaseSensitive)
				{
					CheckValue.CaseSensitive = value;
				}
			}
		}

		public LocalesViewModel Locales
		{
			get
			{
				// Created on first read and then kept, so later reads return the same
				// LocalesViewModel even if CheckValue.Locales is replaced afterwards.
				if (m_Locales == null)
				{
					m_Locales = new LocalesViewModel(CheckValue.Locales);
				}

				return m_Locales;
			}
		}

		#endregion

		protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "CheckedChoice":
					OnPropertyChanged("CheckedChoice");
					break;
				case "UncheckedChoice":
					OnPropertyChanged("UncheckedChoice");
					break;
				case "DefaultForLocale":
					OnPropertyChanged("DefaultForLocale");
					break;
				case "CaseSensitive":
					OnPropertyChanged("CaseSensitive");
					break;
				case "Locales":
					OnPropertyChanged("Locales");
					break;
				default:
					break;
			}
			// The base handler runs for every property name, including names not listed above, and
			// runs after the re-raise.
			base.OnModelPropertyChanged(sender, e);
		}
		protected override void CheckForValidation(string propertyName)
		{
			// A Locales change runs Validate on the whole item instead of the base per-property
			// check.
			if (propertyName == "Locales")
			{
				Validate();
			}
			else
			{
				base.CheckForValidation(propertyName);
			}
		}
	}
}
