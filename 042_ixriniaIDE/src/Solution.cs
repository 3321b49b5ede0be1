using System;
using System.Collections.Generic;
using System.Windows.Input;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using Resources = ixrinia.Resources;

namespace ixrinia.IDE
{
	/// <summary>
	/// The per-user settings kept beside a solution's settings file.
	/// </summary>
	internal class SolutionUserSettings : UserSettings
	{
		private string m_FileName;

		public override string FileName
		{
			get => m_FileName;
			set
			{
				lock (s_Lock)
				{
					m_FileName = value;
					m_XmlDocument = null;
					if (System.IO.File.Exists(m_FileName))
					{
						base.Load();
					}
				}
			}
		}

		public SolutionUserSettings() : base("MRULists")
		{ }
	}

	/// <summary>
	/// A solution: the settings file (.ini), its per-user settings and the repositories the settings
	/// name. Setting SettingsFileName loads a solution; null or empty unloads it.
	/// </summary>
	public class Solution : ObservableObject, ISolution, IDisposable
	{
		private readonly List<RepositoryLoadErrorArgs> m_LoadErrors = new List<RepositoryLoadErrorArgs>();
		private event EventHandler<RepositoryLoadErrorArgs> m_RepositoryLoadError;
		private IBreakPointCollection m_BreakPointCollection;

		public Solution(CommandLineParameters parameters, ILicenseProvider licenseProvider, IUserContext userContext, IDispatcher dispatcher)
		{
			CommandLineParameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
			LicenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
			UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));

			Repository = new SidRepository(new ActionManager(), dispatcher, null);
			UserSettings = new SolutionUserSettings();
			Settings = new IniSettings(UserSettings, UserContext, null);
			Settings.General.Saved += OnGeneralSettingsSaved;
			LicenseProvider.LicenseChanged += OnLicenseProviderLicenseChanged;
		}

		/// <summary>
		/// A handler added after a failed load is told of the errors of that load.
		/// </summary>
		public event EventHandler<RepositoryLoadErrorArgs> RepositoryLoadError
		{
			add
			{
				m_RepositoryLoadError += value;
				m_LoadErrors.ForEach(args => value.Invoke(this, args));
			}
			remove => m_RepositoryLoadError -= value;
		}

		public CommandLineParameters CommandLineParameters { get; }

		protected ILicenseProvider LicenseProvider { get; }

		protected IUserContext UserContext { get; }

		public IBreakPointCollection BreakPoints => m_BreakPointCollection ?? (m_BreakPointCollection = new RegistryBreakPointCollection(new Utilities.Registry(), RunnableManager));

		public IIniSettings Settings { get; }
		ISettings ISolution.Settings => Settings;

		public IUserSettings UserSettings { get; }

		public SidRepository Repository { get; }

		public bool IsRepositoryLoaded => Repository.IsLoaded;

		public RunnableManager RunnableManager => Repository.RunnableManager;
		IRunnableManager ISolution.RunnableManager => RunnableManager;

		public IConnectionManager ConnectionManager => Repository.ConnectionManager;

		public bool IsSolutionLoaded => !string.IsNullOrEmpty(SettingsFileName);

		/// <summary>
		/// The settings file of the loaded solution. Setting it unloads the current solution and
		/// loads the given one: a settings file that cannot be read throws to the caller, a
		/// repository that cannot be opened is reported through RepositoryLoadError.
		/// </summary>
		public string SettingsFileName
		{
			get => Settings.IniFile;
			set
			{
				m_LoadErrors.Clear();
				try
				{
					ClearSettingsFileName();
					if (!string.IsNullOrWhiteSpace(value))
					{
						AssignSettingsFileName(value);
					}
					SetupRepository();
				}
				finally
				{
					OnPropertyChanged(nameof(SettingsFileName));
					OnPropertyChanged(nameof(IsSolutionLoaded));
					OnPropertyChanged(nameof(IsRepositoryLoaded));
				}
			}
		}

		protected virtual void OnRepositoryLoadError(string error, Exception exception)
		{
			var args = new RepositoryLoadErrorArgs(error, exception);
			m_RepositoryLoadError?.Invoke(this, args);
			m_LoadErrors.Add(args);
		}

		protected virtual void AssignSettingsFileName(string settingsFileName)
		{
			Settings.Load(settingsFileName);
		}

		protected virtual void ClearSettingsFileName()
		{
			Settings.Unload();
		}

		/// <summary>
		/// Opens the shared and user repositories the settings name; with no settings file both
		/// names are empty, which closes them.
		/// </summary>
		protected virtual void SetupRepository()
		{
			var sharedFileName = string.IsNullOrWhiteSpace(Settings.IniFile) ? string.Empty : Settings.General.RepositoryShared;
			var localFileName = string.IsNullOrWhiteSpace(Settings.IniFile) ? string.Empty : Settings.General.RepositoryUser;

			if (Repository.SharedFileName != sharedFileName || Repository.LocalFileName != localFileName)
			{
				try
				{
					if (!string.IsNullOrEmpty(localFileName) && string.Compare(sharedFileName, localFileName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						throw new Exception(Resources.UIStrings.RepositoriesCannotBeSame);
					}
					Repository.SharedFileName = sharedFileName;
					Repository.LocalFileName = localFileName;
				}
				catch (Exception exception)
				{
					OnRepositoryLoadError(Resources.UIStrings.UnableToLoadRepository, exception);
				}
				finally
				{
					OnPropertyChanged(nameof(Repository));
					OnPropertyChanged(nameof(IsRepositoryLoaded));
				}
			}
		}

		private void OnGeneralSettingsSaved(object sender, SettingsSavedEventArgs args)
		{
			SetupRepository();
		}

		private void OnLicenseProviderLicenseChanged(LicenseChangedEventArgs args)
		{
			CommandManager.InvalidateRequerySuggested();
			OnPropertyChanged(nameof(IsSolutionLoaded));
			OnPropertyChanged(nameof(IsRepositoryLoaded));
		}

		public void Dispose()
		{
			LicenseProvider.LicenseChanged -= OnLicenseProviderLicenseChanged;
			Settings.General.Saved -= OnGeneralSettingsSaved;
			Repository.Dispose();
		}
	}
}
