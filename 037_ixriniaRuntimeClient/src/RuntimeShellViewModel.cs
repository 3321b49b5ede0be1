using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ixrinia.License;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Base of the runtime client's shell view models: the solution, the licence, the command line,
	/// the menu bar with its recent-files menu, and the batch and recording indicators the shell
	/// shows for the active session.
	/// </summary>
	public abstract class RuntimeShellViewModel : ObservableObject, IRuntimeShell
	{
		protected MRUFileList m_MRUFiles;

		protected RuntimeShellViewModel(IRuntimeSolution solution, ILicenseProvider licenseProvider, CommandLineParameters commandLineParameters)
		{
			Solution = solution ?? throw new ArgumentNullException(nameof(solution));
			LicenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
			CommandLineParameters = commandLineParameters ?? throw new ArgumentNullException(nameof(commandLineParameters));
			Menus = new RuntimeMenusViewModel(licenseProvider);
		}

		public IRuntimeSolution Solution { get; }

		public ILicenseProvider LicenseProvider { get; }

		public CommandLineParameters CommandLineParameters { get; }

		public IRuntimeMenusViewModel Menus { get; }

		/// <summary>
		/// The recent host files of the solution's user settings; created on first read, and the
		/// Recent Files menu follows it.
		/// </summary>
		public MRUFileList MRUFiles
		{
			get
			{
				if (m_MRUFiles == null)
				{
					m_MRUFiles = new MRUSolutionFileList(Solution.UserSettings);
					m_MRUFiles.PropertyChanged += OnMRUFilesPropertyChanged;
					LoadRecentFilesMenu();
				}

				return m_MRUFiles;
			}
		}

		public virtual bool IsBatchMode => false;

		public virtual string BatchModePosition => string.Empty;

		public virtual Visibility BatchModeVisibility => IsBatchMode ? Visibility.Visible : Visibility.Collapsed;

		public abstract DelegateCommand BatchModeNextCommand { get; protected set; }

		public abstract DelegateCommand BatchModePreviousCommand { get; protected set; }

		public virtual Visibility IsRecordingVisibility => Visibility.Collapsed;

		/// <summary>
		/// The menu bar shows unless the command line hides it (-hidetoolbars with HideMenu,
		/// HideMenuFullScreen or HideAll).
		/// </summary>
		public virtual Visibility MenuBarVisibility
		{
			get
			{
				var hide = CommandLineParameters.HideMenusAndToolBars;
				return hide.HasFlag(HideToolbars.HideMenu) || hide.HasFlag(HideToolbars.HideMenuFullScreen) || hide == HideToolbars.HideAll
					? Visibility.Collapsed
					: Visibility.Visible;
			}
		}

		private void OnMRUFilesPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "Files" || string.IsNullOrEmpty(args.PropertyName))
			{
				LoadRecentFilesMenu();
			}
		}

		/// <summary>
		/// One Recent Files item per file, numbered from 1, each opening its file.
		/// </summary>
		private void LoadRecentFilesMenu()
		{
			var children = new List<IMenuItemViewModel>();
			var files = MRUFiles.Files.ToList();
			for (int i = 0; i < files.Count; i++)
			{
				children.Add(new MenuItemViewModel
				{
					Name = "miRecentFile" + i,
					Text = "_" + (i + 1) + ". " + files[i].CompactPath,
					Command = RuntimeCommands.OpenMRUFile,
					CommandParameter = files[i].FullPath,
					IsVisible = true,
					IconSource = "{lookNlFileImage}",
				});
			}

			Menus.RecentFilesMenu.Children = new System.Collections.ObjectModel.ObservableCollection<IMenuItemViewModel>(children);
		}
	}
}
