using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ixrinia.Repository;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	/// <summary>
	/// The locales a rule (check field, subfile marker) applies to, shown as a checked list of the
	/// known locales. Checking or unchecking an entry adds or removes its LCID in the rule's own
	/// list, so the rule is changed in place.
	/// </summary>
	public class LocalesViewModel : ViewModelBase
	{
		private readonly IList<uint> m_Locales;
		private ReadOnlyCollection<LocaleItem> m_Items;

		public LocalesViewModel(IList<uint> locales)
		{
			m_Locales = locales;
		}

		/// <summary>
		/// Every locale of the LocaleList, built on first use.
		/// </summary>
		public ReadOnlyCollection<LocaleItem> Items
		{
			get
			{
				return m_Items ?? (m_Items = new ReadOnlyCollection<LocaleItem>(
					LocaleList.Instance().Locales.Select(locale => new LocaleItem(this, locale)).ToList()));
			}
		}

		/// <summary>
		/// The checked locales, comma separated.
		/// </summary>
		public string Text => string.Join(", ", Items.Where(item => item.IsChecked).Select(item => item.Locale.DisplayName));

		/// <summary>
		/// The "All Locales" entry stands for the repository's neutral locale (0), which matches any.
		/// </summary>
		private static uint ToLCID(Locale locale)
		{
			return (uint)locale.Id == Locale.AllLocales ? LocalesHelper.LOCALE_ALL : (uint)locale.Id;
		}

		private bool Contains(Locale locale) => m_Locales.Contains(ToLCID(locale));

		private void Set(Locale locale, bool isChecked)
		{
			uint lcid = ToLCID(locale);
			if (isChecked && !m_Locales.Contains(lcid))
				m_Locales.Add(lcid);
			else if (!isChecked)
				m_Locales.Remove(lcid);
			OnPropertyChanged(nameof(Text));
		}

		/// <summary>
		/// One locale of the list and whether the rule applies to it.
		/// </summary>
		public class LocaleItem : ViewModelBase
		{
			private readonly LocalesViewModel m_Owner;

			public LocaleItem(LocalesViewModel owner, Locale locale)
			{
				m_Owner = owner;
				Locale = locale;
			}

			public Locale Locale { get; }

			public bool IsChecked
			{
				get { return m_Owner.Contains(Locale); }
				set
				{
					if (value != IsChecked)
					{
						m_Owner.Set(Locale, value);
						OnPropertyChanged(nameof(IsChecked));
					}
				}
			}

			public override string ToString() => Locale.DisplayName;
		}
	}
}
