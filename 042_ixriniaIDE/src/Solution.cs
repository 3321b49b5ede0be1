using System;
using ixrinia.Actions;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;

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
	/// The runtime client's solution as the IDE opens it: the macro actions include those of
	/// ixrinia.Actions, and setting SettingsFileName loads a solution (null or empty unloads it).
	/// </summary>
	public class Solution : RuntimeSolution, IDisposable
	{
		public Solution(CommandLineParameters parameters, ILicenseProvider licenseProvider, IUserContext userContext, IDispatcher dispatcher)
			: base(parameters, CreateActionManager(), licenseProvider, userContext, dispatcher)
		{ }

		private static ActionManager CreateActionManager()
		{
			var actionManager = new ActionManager();
			actionManager.RegisterActionsInAssembly(typeof(ActionsModule).Assembly);
			return actionManager;
		}

		/// <summary>
		/// Loads the settings only: the IDE does not push the solution's skin and colours into the
		/// global UI state as the runtime client does.
		/// </summary>
		protected override void AssignSettingsFileName(string settingsFileName)
		{
			Settings.Load(settingsFileName);
		}

		/// <summary>
		/// Unlike Load, a settings file that cannot be read throws to the caller (DeveloperFrameViewModel
		/// shows it and leaves the recent list alone); a repository that cannot be opened is reported
		/// through RepositoryLoadError.
		/// </summary>
		public new string SettingsFileName
		{
			get => base.SettingsFileName;
			set
			{
				LoadErrors.Clear();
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
	}
}
