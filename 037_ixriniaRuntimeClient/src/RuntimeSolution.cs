using System;
using System.Collections.Generic;
using System.Windows.Input;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using LookColorExtensions = ixrinia.Utilities.UI.LookColorExtensions;
using Resources = ixrinia.Resources;
using SkinHelper = ixrinia.WpfControls.SkinHelper;
using Material = ixrinia.Utilities.UI.Material;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Represents a long-lived manager for a solution.
	/// </summary>
	public class RuntimeSolution : ObservableObject, IRuntimeSolution
	{
		/// <summary>
		/// Implements the setting and storage of user-specified data.
		/// </summary>
		private class RuntimeUserSettings : UserSettings
		{
			private string m_FileName;


			/// <summary>
			/// Gets or sets the location where settings are stored.
			/// </summary>
			public override string FileName
			{
				get => m_FileName;
				set
				{
					lock (s_Lock)
					{
						m_FileName = value;

						// Reset the cached xml document.
						m_XmlDocument = null;

						// Load the file if it exists.
						if (System.IO.File.Exists(m_FileName))
						{
							base.Load();
						}
					}
				}
			}


			public RuntimeUserSettings() : base("MRULists")
			{ }
		}


		protected List<RepositoryLoadErrorArgs> LoadErrors { get; } = new List<RepositoryLoadErrorArgs>();

		/// <summary>
		/// Initialises a new instance of the <see cref="RuntimeSolution"/> class.
		/// </summary>
		/// <param name="parameters">The command line parameters.</param>
		/// <param name="actionManager">The action manager used to create action instances.</param>
		/// <param name="licenseProvider">Provides the license.</param>
		/// <param name="userContext">The user context.</param>
		/// <param name="dispatcher">The dispatcher.</param>
		public RuntimeSolution(CommandLineParameters parameters, ActionManager actionManager, ILicenseProvider licenseProvider, IUserContext userContext, IDispatcher dispatcher)
		{
			CommandLineParameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
			LicenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
			UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));

			// Instantiate the repository
			Repository = new SidRepository(actionManager, dispatcher, null);

			// Instantiate the configuration
			UserSettings = new RuntimeUserSettings();
			Settings = new IniSettings(UserSettings, UserContext, null);

			Settings.General.Saved += OnGeneralSettingsSaved;
			// Set the keepalive based on the command-line argument.
			((ISettings)Settings).Preferences.KeepAlive = CommandLineParameters.KeepAliveTimeout;

			// Listen for license changes
			LicenseProvider.LicenseChanged += OnLicenseProviderLicenseChanged;
		}



		/// <summary>
		/// Invoked when the repository detects an error during loading.
		/// </summary>
		public event EventHandler<RepositoryLoadErrorArgs> RepositoryLoadError
		{
			add
			{
				m_RepositoryLoadError += value;
				// Replays every error recorded since the last load to the new subscriber only, so
				// a handler attached after a failed load still sees the failure. The replay runs
				// after the handler is added, so the handler is called once per stored error.
				LoadErrors.ForEach(loadErrorArgs => value.Invoke(this, loadErrorArgs));
			}
			remove => m_RepositoryLoadError -= value;
		}

		private event EventHandler<RepositoryLoadErrorArgs> m_RepositoryLoadError;

		/// <summary>
		/// Invoked when the repository detects an error during loading.
		/// </summary>
		/// <param name="error">An error message.</param>
		/// <param name="exception">The exception, if any.</param>
		protected virtual void OnRepositoryLoadError(string error, Exception exception)
		{
			var args = new RepositoryLoadErrorArgs(error, exception);
			m_RepositoryLoadError?.Invoke(this, args);
			// The error is stored after live subscribers are notified, so it is replayed only to
			// handlers added later and never twice to a current one.
			LoadErrors.Add(args);
		}

		/// <summary>
		/// Gets the collection of breakpoints implemented by this runnable manager.
		/// </summary>
		public IBreakPointCollection BreakPoints => m_BreakPointCollection ?? (m_BreakPointCollection = new RegistryBreakPointCollection(new Utilities.Registry(), RunnableManager));
		private IBreakPointCollection m_BreakPointCollection;


		/// <summary>
		/// Gets the solution settings.
		/// </summary>
		public IIniSettings Settings { get; }
		ISettings ISolution.Settings => Settings;


		/// <summary>
		/// Gets the repository.
		/// </summary>
		public SidRepository Repository { get; }

		/// <summary>
		/// Gets whether the repository is loaded.
		/// </summary>
		public bool IsRepositoryLoaded => Repository.IsLoaded;

		/// <summary>
		/// Gets the runnable manager.
		/// </summary>
		public RunnableManager RunnableManager => Repository.RunnableManager;
		IRunnableManager ISolution.RunnableManager => RunnableManager;

		/// <summary>
		/// Gets the connection manager.
		/// </summary>
		public IConnectionManager ConnectionManager => Repository.ConnectionManager;


		/// <summary>
		/// Gets the settings file name, including the path.
		/// </summary>
		/// <value>A <see cref="string"/>.</value>
		public string SettingsFileName => Settings.IniFile;

		/// <summary>
		/// Loads the specified settings file.
		/// </summary>
		/// <param name="settingsFileName">Name of a settings file to load.</param>
		public void Load(string settingsFileName)
		{
			// Errors from a previous load are dropped first, so late subscribers only see failures
			// of this load.
			LoadErrors.Clear();

			// Any exception from unloading, loading or repository setup is turned into a load
			// error rather than thrown to the caller.
			try
			{
				// Clear the settings file
				ClearSettingsFileName();

				// Load the settings file
				if (!string.IsNullOrWhiteSpace(settingsFileName))
				{
					AssignSettingsFileName(settingsFileName);
				}

				// Now setup the repository
				SetupRepository();
				// Runs even when no settings file was given, in which case the repository is set
				// up with empty file names.
				Repository.ResynchronisationEnabled = true;

				// Outside developer products, write escalation is only enabled on the local database
				if (!LicenseProvider.License.ExecutingProductType.IsDeveloper())
				{
					// Only the local database, when present, keeps write escalation. For developer
					// products both flags are left as they were.
					Repository.WriteEscalationEnabled = false;

					if (Repository.LocalDatabase != null)
					{
						Repository.LocalDatabase.WriteEscalationEnabled = true;
					}
				}
			}
			catch (Exception e)
			{
				OnRepositoryLoadError(Resources.UIStrings.UnableToLoadSolution, e);
			}
			finally
			{
				// Notify the world in one go that we are done, rather than mutliple changes in the solution loaded state
				OnPropertyChanged(nameof(SettingsFileName));
				// These notifications run in the finally block, so listeners are told of the final
				// state even after a failed load.
				OnPropertyChanged(nameof(IsSolutionLoaded));
				OnPropertyChanged(nameof(IsRepositoryLoaded));
			}
		}

		/// <summary>
		/// Loads the default solution.
		/// </summary>
		public void Unload()
		{
			// Execute the command to load an invalid solution (emulates unloading the solution)
			// We never really unload, loading an invalid solution avoids all of the if-checks around the command
			Load(string.Empty);
		}


		/// <summary>
		/// Gets whether a solution is loaded.
		/// </summary>
		/// <value>A <see cref="bool"/>.</value>
		public bool IsSolutionLoaded => !string.IsNullOrEmpty(SettingsFileName);


		/// <summary>
		/// Gets the command line parameters loaded.
		/// </summary>
		/// <value>A <see cref="CommandLineParameters"/> instance.</value>
		public CommandLineParameters CommandLineParameters { get; }


		/// <summary>
		/// Gets the license provider.
		/// </summary>
		/// <value>An implementation of a ILicenseProvider.</value>
		private ILicenseProvider LicenseProvider { get; }

		/// <summary>
		/// Gets the user context.
		/// </summary>
		/// <value>An implementation of a IUserContext.</value>
		protected IUserContext UserContext { get; }

		/// <summary>
		/// Gets the user settings.
		/// </summary>
		/// <value>An IUserSettings instance.</value>
		public IUserSettings UserSettings { get; }

		/// <summary>
		/// The skin and colours are pushed to global UI state after the settings load, because they
		/// cannot be bound to the settings object.
		/// </summary>
		protected virtual void AssignSettingsFileName(string settingsFileName)
		{
			Settings.Load(settingsFileName);

			// Make sure the UI reflects the settings.
			// NOTE: There is no way to associate a skin agnostically with an object,
			// so we need to inform the skin helper of the change.
			SkinHelper.Skin = Settings.Display.Skin;
			// Map a settings material primary color to a UI Material class Media Color
			Material.PrimaryColor = LookColorExtensions.ToMediaColor(Settings.Display.MaterialPrimaryColor);
			// Both material colours come from the newly loaded display settings, so any colour
			// changed in the file takes effect on the next load.
			Material.SecondaryColor = LookColorExtensions.ToMediaColor(Settings.Display.MaterialSecondaryColor);
		}

		protected virtual void ClearSettingsFileName()
		{
			Settings.Unload();
		}

		/// <summary>
		/// With no settings file loaded, both repository names are empty, which detaches the shared
		/// and user repositories.
		/// </summary>
		protected virtual void SetupRepository()
		{
			// Configure the repositories from the Ini File
			var sharedFileName =
				string.IsNullOrWhiteSpace(Settings.IniFile)
					? string.Empty
					: Settings.General.RepositoryShared;

			// The same rule applies to the user repository.
			var localFileName =
				string.IsNullOrWhiteSpace(Settings.IniFile)
					? string.Empty
					: Settings.General.RepositoryUser;

			// Only load up repositories that differ from existing
			if (Repository.SharedFileName != sharedFileName || Repository.LocalFileName != localFileName)
			{
				// A failure here is reported as a repository load error, and the repository file
				// names are left unchanged.
				try
				{
					// The shared and user repositories must be different files.
					if (!string.IsNullOrEmpty(localFileName) && string.Compare(sharedFileName, localFileName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						// Names are compared ignoring case, so "A.db" and "a.db" count as the same
						// file. When the user name is empty, the check is skipped, so an empty
						// shared name is allowed.
						throw new Exception(Resources.UIStrings.RepositoriesCannotBeSame);
					}
					else
					{
						// Synchronize the user configuration with the user repository
						Repository.SharedFileName = sharedFileName;
						// The shared name is assigned before the local one. If the local
						// assignment throws, the shared change has already been applied.
						Repository.LocalFileName = localFileName;
					}
				}
				catch (Exception exception)
				{
					OnRepositoryLoadError(Resources.UIStrings.UnableToLoadRepository, exception);
				}
				finally
				{
					// These notifications are raised only when a file name differed, whether or
					// not the assignment succeeded.
					OnPropertyChanged(nameof(Repository));
					OnPropertyChanged(nameof(IsRepositoryLoaded));
				}
			}
		}



		/// <summary>
		/// Saving the general settings can change the repository paths, so the repositories are
		/// compared again and re-attached if they differ.
		/// </summary>
		private void OnGeneralSettingsSaved(object sender, SettingsSavedEventArgs args)
		{
			SetupRepository();
		}



		/// <summary>
		/// Handles the license changed event.
		/// </summary>
		/// <param name="args">Empty event arguments object.</param>
		private void OnLicenseProviderLicenseChanged(LicenseChangedEventArgs args)
		{
			// Command availability can depend on the licence, so WPF is asked to re-query
			// CanExecute for all commands.
			CommandManager.InvalidateRequerySuggested();
			OnPropertyChanged(nameof(IsSolutionLoaded));
			OnPropertyChanged(nameof(IsRepositoryLoaded));
		}


		/// <summary>
		/// Unhooks events and releases unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Handlers are detached so that the licence provider and the settings no longer call
			// back into a disposed instance.
			LicenseProvider.LicenseChanged -= OnLicenseProviderLicenseChanged;
			Repository.Dispose();
			Settings.General.Saved -= OnGeneralSettingsSaved;
		}
	}
}
