/*
 * Edits general settings and sign-on credentials in a settings details pane. Most settings pass
 * straight through to the IIniGeneralSettings object, whose change events are re-raised here and
 * mark the pane as changed. Username, password and confirmation are held in local fields and are
 * written to the common user configuration only on save. Saving first closes the debugger window
 * and open rules if either repository path differs from the last baseline, then writes settings
 * and credentials. Close reloads the settings when edits are unsaved and removes both event
 * subscriptions made in the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel;

using ixrinia.Configuration;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	public class GeneralSettingsViewModel : DetailsViewModel
	{
		#region Private Fields

		private readonly IIniGeneralSettings m_GeneralSettings;

		/// <summary>
		/// Repository paths are captured at construction and after each successful save.
		/// CloseRepositoryRelatedViews compares the current paths against them.
		/// </summary>
		private string m_OriginalRepositoryShared;
		private string m_OriginalRepositoryUser;

		/// <summary>
		/// Credentials are edited locally and seeded from the user configuration. The confirmation
		/// starts equal to the password, so a freshly opened pane passes the match check.
		/// </summary>
		protected string m_ConfirmPassword = string.Empty;
		protected string m_Username = string.Empty;
		protected string m_Password = string.Empty;
		#endregion // Private Fields

		#region Constructor(s)

		public GeneralSettingsViewModel(IDetailsPaneViewModel detailsPane, IIniGeneralSettings generalSettings, ICommonUserConfiguration userConfiguration) :
			base(detailsPane, generalSettings)
		{
			m_GeneralSettings = generalSettings;
			// Close removes this subscription. Without Close, the settings object keeps this view
			// model reachable.
			m_GeneralSettings.PropertyChanged += OnGeneralSettingsPropertyChanged;

			CommonUserConfiguration = userConfiguration;
			m_Username = userConfiguration.SignonUsername;
			m_Password = userConfiguration.SignonPassword;
			m_ConfirmPassword = userConfiguration.SignonPassword;

			// The fields are seeded before the handler is attached, so seeding raises no
			// notifications.
			AttachCommonUserConfigurationPropertyChangedHandler();
			UpdateOriginalPaths();
			}

		#endregion // Constructor(s)

		#region Public Properties

		public IIniGeneralSettings General
		{
			get { return m_GeneralSettings; }
		}

		public ICommonUserConfiguration CommonUserConfiguration { get; private set; }

		/// <summary>
		/// Gets the Title of the DetailsPane.
		/// </summary>
		public override string Title
		{
			get { return Resources.UIStrings.GeneralSettings; }
		}

		public override bool IsViewOfSettings
		{
			get { return true; }
		}

		public string LabelDescription
		{
			get { return General.LabelDescription; }
			set { General.LabelDescription = value; }
		}

		public string LabelIcon
		{
			get { return General.LabelIcon; }
			set { General.LabelIcon = value; }
		}

		/// <summary>
		/// Only the Stored variant is settable through this view model. The plain value is only
		/// read back from the settings object.
		/// </summary>
		public string RepositoryShared
		{
			get { return General.RepositoryShared; }
		}

		public string StoredRepositoryShared
		{
			get { return General.StoredRepositoryShared; }
			set { General.StoredRepositoryShared = value; }
		}

		public string RepositoryUser
		{
			get { return General.RepositoryUser; }
		}

		public string StoredRepositoryUser
		{
			get { return General.StoredRepositoryUser; }
			set { General.StoredRepositoryUser = value; }
		}

		public string SmartFrameURL
		{
			get { return General.SmartFrameURL; }
		}

		public string StoredSmartFrameURL
		{
			get { return General.StoredSmartFrameURL; }
			set { General.StoredSmartFrameURL = value; }
		}

		public virtual string SignonUsername
		{
			get { return m_Username; }
			set
			{
				// The pane is marked changed only when SetProperty reports that the value
				// differed.
				if (SetProperty(ref m_Username, value, "SignonUsername"))
				{
					ChangeState = EnumChanged.HasChanged;
				}
			}
		}

		public virtual string SignonPassword
		{
			get { return m_Password; }
			set
			{
				// Both password names are raised because the mismatch error on ConfirmPassword
				// depends on both fields. Validate then re-runs the match check.
				if (SetProperty(ref m_Password, value, "SignonPassword", "ConfirmPassword"))
				{
					Validate();
					ChangeState = EnumChanged.HasChanged;
				}
			}
		}

		public virtual string ConfirmPassword
		{
			get { return m_ConfirmPassword; }
			set
			{
				if (SetProperty(ref m_ConfirmPassword, value, "ConfirmPassword", "SignonPassword"))
				{
					Validate();
					ChangeState = EnumChanged.HasChanged;
				}
			}
		}

		public string GoogleMapsApiKey { 
			get => General.GoogleMapsApiKey;
			set => General.GoogleMapsApiKey = value;
		}
		#endregion // Public Properties

        #region Private FIelds
        /// <summary>
        /// Focus is not a setting, so changing it does not mark the pane as changed.
        /// </summary>
        private bool m_IsFocused = true;
        #endregion Private Fields

        #region Private/Protected Methods
        public bool IsFocused
        {
            get
            {
                return m_IsFocused;
            }
            set
            {
                SetProperty(ref m_IsFocused, value, "IsFocused");
            }
        }

        public override void Close()
		{
			// Setters write edits straight into the settings object, so reloading is what discards
			// unsaved edits.
			if (ChangeState == EnumChanged.HasChanged)
			{
				m_GeneralSettings.Load();
			}

			m_GeneralSettings.PropertyChanged -= OnGeneralSettingsPropertyChanged;
			DetachCommonUserConfigurationPropertyChangedHandler();

			base.Close();
		}

		protected override void InternalSave()
		{
			// If a repository path changed and the debugger window or an open rule refuses to
			// close, the save is abandoned and nothing is written.
			if (!CloseRepositoryRelatedViews())
				return;

			// The handler is detached while this pane writes its own credentials to the user
			// configuration. Those writes are therefore not copied back into the fields or
			// re-announced.
			DetachCommonUserConfigurationPropertyChangedHandler();
			General.Save();
			base.InternalSave();
			CommonUserConfiguration.SignonUsername = SignonUsername;
			CommonUserConfiguration.SignonPassword = SignonPassword;
			AttachCommonUserConfigurationPropertyChangedHandler();
			// Sets a new baseline, so later saves compare against the paths just saved.
			UpdateOriginalPaths();
		}

		/// <summary>
		/// See DataValidator.InnerValidate.
		/// Adds an error if the Confirm Password does not match the Password.
		/// </summary>
		protected override void InnerValidate(IDictionary<string, string> errors)
		{
			base.InnerValidate(errors);

			// This is an ordinal string comparison, and two null values count as matching.
			if (SignonPassword != ConfirmPassword)
			{
				errors.Add("ConfirmPassword", "Passwords do not match");
			}
		}

		private void OnGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Every listed name is re-raised under the same name and marks the pane as changed.
			// Names not listed are ignored.
			switch (e.PropertyName)
			{
				case "LabelDescription":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "LabelIcon":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "RepositoryShared":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "StoredRepositoryShared":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "RepositoryUser":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "StoredRepositoryUser":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "SmartFrameURL":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
				case "StoredSmartFrameURL":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;

				case "SignonUsername":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;

				case "SignonPassword":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;

				case "ConfirmPassword":
					OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;		
					
				case "GoogleMapsApiKey":
				    OnPropertyChanged(e.PropertyName);
					ChangeState = EnumChanged.HasChanged;
					break;
			}

			// The mirrored call passes a null sender so it cannot mirror again. For example,
			// SignonPassword from the settings also raises ConfirmPassword, and that second call
			// stops at this check.
			if (sender != null)
			{
				if (e.PropertyName == "SignonPassword")
				{
					OnGeneralSettingsPropertyChanged(null, new PropertyChangedEventArgs("ConfirmPassword"));
				}

				if (e.PropertyName == "ConfirmPassword")
				{
					OnGeneralSettingsPropertyChanged(null, new PropertyChangedEventArgs("SignonPassword"));
				}
			}
		}

		private void UpdateOriginalPaths()
		{
			m_OriginalRepositoryShared = m_GeneralSettings.RepositoryShared;
			m_OriginalRepositoryUser = m_GeneralSettings.RepositoryUser;
		}

		private bool CloseRepositoryRelatedViews()
		{
			// A change to either path counts. For example, if only RepositoryUser moved, the views
			// still close.
			if ((General.RepositoryShared != m_OriginalRepositoryShared) ||
				(General.RepositoryUser != m_OriginalRepositoryUser))
			{
				if (!DetailsPane.Frame.Debugger.CloseWindow())
					return false;

				// When the debugger window does close, the save proceeds only if all rules also
				// close.
				return DetailsPane.CloseAllRules();
			}

			return true;
		}

		/// <summary>
		/// External changes to the user configuration overwrite the fields directly and bypass the
		/// setters. As a result, ChangeState is not marked and validation is not re-run. A new
		/// password also resets the confirmation.
		/// </summary>
		private void CommonUserConfigurationPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SignonUsername":
					m_Username = CommonUserConfiguration.SignonUsername;
					OnPropertyChanged(e.PropertyName);
					break;

				case "SignonPassword":
					m_Password = CommonUserConfiguration.SignonPassword;
					m_ConfirmPassword = CommonUserConfiguration.SignonPassword;
					OnPropertyChanged(e.PropertyName);
					OnPropertyChanged("ConfirmPassword");
					break;
			}
		}

		private void DetachCommonUserConfigurationPropertyChangedHandler()
		{
			// When the configuration raises no change events, there is no live sync and only the
			// constructor's copy applies.
			if (CommonUserConfiguration is INotifyPropertyChanged)
				(CommonUserConfiguration as INotifyPropertyChanged).PropertyChanged -= CommonUserConfigurationPropertyChangedHandler;
		}

		private void AttachCommonUserConfigurationPropertyChangedHandler()
		{
			if (CommonUserConfiguration is INotifyPropertyChanged)
				(CommonUserConfiguration as INotifyPropertyChanged).PropertyChanged += CommonUserConfigurationPropertyChangedHandler;
		}

		#endregion // Private/Protected Methods
	}
}
