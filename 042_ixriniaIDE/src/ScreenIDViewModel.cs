/*
 * Wraps a ScreenID repository object for WPF binding. It exposes an icon chosen from the screen's
 * form flags, a record state icon and tooltip that switch to a warning when another screen
 * conflicts, a sorted locale list with the active locale, and visibility and enable switches. The
 * locale list is built lazily once and shared by every instance. When the model raises a property
 * change, OnModelPropertyChanged re-raises the view properties that depend on it so that bindings
 * refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Resources;
using System.Windows;
using System.Windows.Media;

namespace ixrinia.IDE
{
	public class ScreenIDViewModel : DbItemViewModel<ScreenID>
	{
		private ScreenID m_ScreenID;

		public ScreenIDViewModel(ScreenID screenID)
			: base(screenID)
		{
			m_ScreenID = screenID;
			Locales = GlobalLocales;
		}

		/// <summary>
		/// Static, so one cached sequence serves all instances. It is a deferred OrderBy query, so
		/// each enumeration re-sorts the current localeList.Locales contents.
		/// </summary>
		private static IEnumerable<Locale> s_GlobalLocales;
		private static IEnumerable<Locale> GlobalLocales
		{
			get
			{
				if (s_GlobalLocales == null)
				{
					LocaleList localeList = LocaleList.Instance();

					// sort the list by display name
					s_GlobalLocales = localeList.Locales.OrderBy(locale => locale.DisplayName);
				}
				return s_GlobalLocales;
			}
		}

		#region View data

		public ScreenID ScreenID
		{
			get
			{
				return m_ScreenID;
			}
		}

		public string FormIconResourceName
		{
			get
			{
				// The invalid check comes first, so an error icon wins over every form kind; for
				// example, an invalid master form gives lookFormWithErrorsImage.
				if (m_ScreenID.IsInvalid)
				{
					return "lookFormWithErrorsImage";
				}

				if (m_ScreenID.IsMasterForm)
				{
					return "lookMasterFormImage";
				}
				else if (m_ScreenID.IsAddedForm)
				{
					return "lookAddedFormImage";
				}
				else if (m_ScreenID.IsGeneratedForm)
				{
					return "lookGeneratedFormImage";
				}
				else if (m_ScreenID.IsHostPopupForm)
				{
					if (m_ScreenID.Generic)
					{
						return "lookPopupFormGenericImage";
					}
					else
					{
						return "lookPopupFormImage";
					}
				}
				else
				{
					if (m_ScreenID.Generic)
					{
						return "lookHostFormGenericImage";
					}
					else
					{
						return "lookHostFormImage";
					}
				}
			}
		}

		public ImageSource FormIconImage
		{
			get
			{
				// A missing key gives null, which the cast passes through; a resource of another
				// type would throw InvalidCastException.
				return (BitmapImage)System.Windows.Application.Current.TryFindResource(FormIconResourceName);
			}
		}

		public override ImageSource RecordStateImage
		{
			get
			{
				ImageSource baseRecordStateImage = base.RecordStateImage;
				if (null != m_ScreenID.ConflictingID) // warning overrides base visibility state
				{
					baseRecordStateImage = ResourceHelper.LoadImage("lookWarningImage", "lookDefaultImage");
				}
				return baseRecordStateImage;
			}
		}

		public override string RecordStateToolTip
		{
			get
			{
				string recordStateText = base.RecordStateToolTip;
				if (null != m_ScreenID.ConflictingID) // warning overrides base text
				{
					string warningFormat = UIStrings.ConflictWarning;
					// The format string gets the conflicting screen's name as its only argument.
					recordStateText = string.Format(warningFormat, m_ScreenID.ConflictingID.Name);
				}
				return recordStateText;
			}
		}

		public IEnumerable<Locale> Locales { get; private set; }

		public Locale ActiveLocale
		{
			get
			{
				// Compares each locale Id with the uint Locale cast to int, and yields null when
				// no listed locale has that id.
				return Locales.Where(locale => locale.Id == (int)ScreenID.Locale).FirstOrDefault();
			}
			set
			{
				// value must not be null, or reading Id throws.
				ScreenID.Locale = (uint)value.Id;
			}
		}

		public Visibility HostVisibility
		{
			get
			{
				// Collapsed rather than Hidden, so host-only controls take no layout space.
				if (!ScreenID.IsHostForm)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public bool SmartClientsEnabled
		{
			get
			{
				// The three client toggles share this rule: all are disabled while AnyClient is
				// set.
				return !ScreenID.AnyClient;
			}
		}

		public bool ThinClientsEnabled
		{
			get
			{
				return !ScreenID.AnyClient;
			}
		}

		public bool MobileClientsEnabled
		{
			get
			{
				return !ScreenID.AnyClient;
			}
		}
		#endregion View data

		public override string ToString()
		{
			return ScreenID.Name;
		}

		protected override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// The base handler runs first; names not matched below get no extra notifications
			// here.
			base.OnModelPropertyChanged(sender, args);

			switch (args.PropertyName)
			{
				case "AnyClient":
					OnPropertyChanged("SmartClientsEnabled");
					OnPropertyChanged("ThinClientsEnabled");
					OnPropertyChanged("MobileClientsEnabled");
					break;
				case "Flags":
					// update icon
					OnPropertyChanged("FormIconImage");
					break;
				case "ConflictingID":
					// update icon conflict state
					OnPropertyChanged("RecordStateImage");
					OnPropertyChanged("RecordStateToolTip");
					break;
			}
		}
	}
}
