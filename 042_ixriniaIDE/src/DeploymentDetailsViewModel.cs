/*
 * Backs the deployment editor. It loads the solution's .deployment XML file into package view
 * models, lets the user add, duplicate, delete, select and publish packages, and writes the file
 * back when the details pane saves. The Packages list and the separate selection collection are
 * shared by every command. Selection changes attach or detach package event handlers and refresh
 * PackageViewModel, which the duplicate-name check relies on. ChangeState tracks unsaved edits:
 * output-folder changes, package additions and removals, and package property changes set it,
 * while loading resets it.
 */
namespace ixrinia.IDE
{
	using System;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Xml;
	using System.Xml.Linq;
	using Configuration;
	using RuntimeClient;
	using Utilities;
	using Utilities.IO;
	using Utilities.UI;
	using Resources;

	public class DeploymentDetailsViewModel : DetailsViewModel
	{
		private readonly IDeveloperSolution m_Solution;
		/// <summary>
		/// This is the same object passed to the base class, and the output folder property reads
		/// and writes it directly.
		/// </summary>
		private readonly IDeploymentSettings m_Deployment;
		private readonly IDeploymentPublisher m_DeploymentPublisher;
		private readonly IDirectoryHelper m_DirectoryHelper;

		/// <summary>
		/// Holds every package in file order, and save writes them in this order.
		/// </summary>
		public ObservableCollection<DeploymentPackageViewModel> Packages { get; }

		/// <summary>
		/// This is the view's multi-selection. The duplicate, delete and deploy guards and the
		/// publish loop read this collection, not Packages.
		/// </summary>
		public ObservableCollection<DeploymentPackageViewModel> SelectedPackages { get; }

		/// <summary>
		/// Null unless exactly one package is selected; with two selected it is null.
		/// </summary>
		public DeploymentPackageViewModel PackageViewModel =>
			this.SelectedPackages.Count == 1 ? this.SelectedPackages[0] : null;

		public string PackageOutputFolder
		{
			get => this.m_Deployment.PackageOutputFolder;

			set
			{
				if (value != this.m_Deployment.PackageOutputFolder)
				{
					this.m_Deployment.PackageOutputFolder = value;
					this.OnPropertyChanged(nameof(PackageOutputFolder));
				}
			}
		}

		/// <summary>
		/// These are indexes into the view's tab control. New and duplicated packages switch to
		/// PropertiesTab so the name can be edited at once.
		/// </summary>
		public const int PropertiesTab = 0;
		public const int FilesTab = 1;

		/// <summary>
		/// The editor opens on the files tab.
		/// </summary>
		private int m_SelectedTabIndex = FilesTab;

		public int SelectedTabIndex
		{
			get => this.m_SelectedTabIndex;
			set
			{
				if (value != this.m_SelectedTabIndex)
				{
					this.m_SelectedTabIndex = value;
					this.OnPropertyChanged(nameof(this.SelectedTabIndex));
				}
			}
		}

		public DeploymentDetailsViewModel(
			IDeveloperSolution solution,
			IDetailsPaneViewModel detailsPane,
			IDeploymentSettings deploymentSettings,
			IDeploymentPublisher deploymentPublisher,
			IDirectoryHelper directoryHelper)
			: base(detailsPane, deploymentSettings)
		{
			this.m_Solution = solution;
			this.m_Deployment = deploymentSettings;
			this.m_DeploymentPublisher = deploymentPublisher;
			this.m_DirectoryHelper = directoryHelper;
			this.Packages = new ObservableCollection<DeploymentPackageViewModel>();
			this.SelectedPackages = new ObservableCollection<DeploymentPackageViewModel>();
			// Subscribed before anything is selected, so the first selection below already wires
			// up the package's handlers.
			this.SelectedPackages.CollectionChanged += this.OnSelectedPackagesCollectionChanged;

			this.BrowseForOutputFolderCommand = new DelegateCommand(
				p => this.DoBrowseForOutputFolder(),
				p => true);

			this.HelpCommand = new DelegateCommand(
				p => this.DoOpenHelp(),
				p => true);

			this.NewPackageCommand = new DelegateCommand(
				p => this.DoNewPackage(),
				p => this.CanNewPackage);

			this.DuplicatePackageCommand = new DelegateCommand(
				p => this.DoDuplicatePackage(),
				p => this.CanDuplicatePackage);

			this.DeletePackageCommand = new DelegateCommand(
				p => this.DoDeletePackage(),
				p => this.CanDeletePackage);

			this.SelectAllCommand = new DelegateCommand(
				p => this.DoSelectAll(),
				p => this.CanSelectAll);

            this.DeployCommand = new DelegateCommand(
		        p => this.DoDeploy(),
		        p => this.CanDeploy);

            // Loading runs before the fallback below, so a missing or empty file yields one
            // default package instead of none.
            this.LoadDeployment();

			if (this.Packages.Count == 0)
			{
				this.DoNewPackage();
			}
			else
			{
				this.SelectedPackages.Add(this.Packages.First());
			}

			// Loading and creating the default package can both mark the editor changed, so
			// resetting here makes a freshly opened editor start clean.
			ChangeState = EnumChanged.HasNotChanged;
		}

		public override string Title => UIStrings.Deployment;

		public override bool IsViewOfRepository => false;

		public DelegateCommand BrowseForOutputFolderCommand { get; }

		public DelegateCommand HelpCommand { get; }

		private void DoBrowseForOutputFolder()
		{
			// The current folder is the dialog's starting point. The property, and so ChangeState,
			// changes only if the user confirms.
			string folder = this.PackageOutputFolder;
			if (this.DetailsPane.FileDialogService.ShowBrowseFolderDialog(
					UIStrings.PackageOutputFolder,
					folder,
					out folder))
			{
				this.PackageOutputFolder = folder;
			}
		}

		private void DoOpenHelp()
		{
			var source = "http://www.vendor.example/help/v10/#Using_product/Deployment/Deployment.htm";
			HelpSingleton.Show(source);
		}

		public DelegateCommand NewPackageCommand { get; }

		private void DoNewPackage()
		{
		    var names = this.Packages.Select(p => p.Name);
			// NextUniqueStrictName receives every existing package name plus the base name from
			// UIStrings.NewPackageName.
			var packageName = UniqueNameGenerator.NextUniqueStrictName(names, UIStrings.NewPackageName);
			var package = new DeploymentPackage { Name = packageName };
			package.AddFile(DataPathResolver.BasePath, this.m_Solution.SettingsFileName);
			if (!string.IsNullOrWhiteSpace(this.m_Solution.Repository?.SharedFileName))
			{
				package.AddFile(DataPathResolver.BasePath, this.m_Solution.Repository.SharedFileName);
			}

			if (!string.IsNullOrWhiteSpace(this.m_Solution.Repository?.LocalFileName))
			{
				package.AddFile(DataPathResolver.BasePath, this.m_Solution.Repository.LocalFileName);
			}

			var debugSettings = new DeploymentPackageViewModel(
				this,
				package,
				this.DetailsPane.FileDialogService,
				this.DetailsPane.MessageBoxService,
				this.DetailsPane.ModalDialogService);
			this.Packages.Add(debugSettings);
			this.SelectedPackages.Clear();
			this.SelectedPackages.Add(debugSettings);
			// Selecting only the new package, switching tabs and selecting the whole name lets the
			// user type a name right away. PackageViewModel is non-null here because exactly one
			// package is selected.
			this.SelectedTabIndex = PropertiesTab;
			this.PackageViewModel.NameSelection = TextSelection.SelectAll;
			this.ChangeState = EnumChanged.HasChanged;
		}

		private bool CanNewPackage => true;

		public DelegateCommand DuplicatePackageCommand { get; }

		private void DoDuplicatePackage()
		{
			// CanDuplicatePackage requires exactly one selection, so index 0 is the source
			// package.
			var oldSettings = this.SelectedPackages[0];
            var names = this.Packages.Select(p => p.Name);
		    var packageName = UniqueNameGenerator.NextUniqueStrictName(names, oldSettings.Name);
			var package = oldSettings.Model.Clone();
			package.Name = packageName;
			var debugSettings = new DeploymentPackageViewModel(
				this,
				package,
				this.DetailsPane.FileDialogService,
				this.DetailsPane.MessageBoxService,
				this.DetailsPane.ModalDialogService);
			// Inserting at index + 1 puts the copy right after its source; duplicating the second
			// of three packages makes the copy third.
			var index = this.Packages.IndexOf(oldSettings);
			this.Packages.Insert(index + 1, debugSettings);
			this.SelectedPackages.Clear();
			this.SelectedPackages.Add(debugSettings);
			this.SelectedTabIndex = PropertiesTab;
			this.PackageViewModel.NameSelection = TextSelection.SelectAll;
			this.ChangeState = EnumChanged.HasChanged;
		}

		private bool CanDuplicatePackage => this.SelectedPackages.Count == 1;

		public DelegateCommand DeletePackageCommand { get; }

		private void DoDeletePackage()
		{
			var iniSettings = this.m_Solution.Settings;
			// Confirmation is asked only when settings exist and the preference requests it. A
			// false dialog result cancels the delete.
			if (iniSettings != null && iniSettings.Preferences.ConfirmDelete)
			{
				var viewModel = new ConfirmationDialogViewModel(
					UIStrings.ConfirmDelete,
					string.Format(UIStrings.ConfirmDeleteSelectedItems),
					UIStrings.Delete,
					false);
				var result = this.DetailsPane.ModalDialogService.ShowDialog(viewModel);
				if (result == false)
				{
					return;
				}
			}

			// Remembers where the first selected package sits, so a neighbour can be selected
			// after removal.
			var index = this.Packages.IndexOf(this.SelectedPackages.FirstOrDefault());

			var models = this.SelectedPackages.ToArray();
			foreach (var model in models)
			{
				this.Packages.Remove(model);
			}

			this.ChangeState = EnumChanged.HasChanged;

			// Clamps the remembered index into the remaining range. With A, B, C and B deleted,
			// index 1 selects C. With C deleted, index 2 becomes 1 and selects B. With everything
			// deleted, Count - 1 is -1 and nothing is selected.
			index = Math.Min(Math.Max(index, 0), this.Packages.Count - 1);
			if (index >= 0 && index < this.Packages.Count)
			{
				this.SelectedPackages.Clear();
				this.SelectedPackages.Add(this.Packages[index]);
			}
		}

		private bool CanDeletePackage => this.SelectedPackages.Count > 0;

		public DelegateCommand SelectAllCommand { get; }

		private void DoSelectAll()
		{
			// Only missing packages are added, so the selection keeps its order and no package
			// gets its handlers attached twice.
			foreach (var package in this.Packages)
			{
				if (!this.SelectedPackages.Contains(package))
				{
					this.SelectedPackages.Add(package);
				}
			}
		}

		private bool CanSelectAll => this.Packages.Count > 0;

		public DelegateCommand DeployCommand { get; }

		private void DoDeploy()
		{
			// A missing output folder can be created on request. Cancelling the prompt or a failed
			// creation stops the deploy before anything is published.
			if (!this.m_DirectoryHelper.Exists(this.PackageOutputFolder))
			{
				MessageBoxResult result = this.DetailsPane.MessageBoxService.Show(
					"Folder '" + this.PackageOutputFolder + "' does not exist. Create?", 
					"Path not found",
					MessageBoxButton.OKCancel);

				if (result != MessageBoxResult.OK)
				{
					return;
				}

				try
				{
					this.m_DirectoryHelper.CreateDirectory(this.PackageOutputFolder);
				}

				catch (Exception ex)
				{
					this.DetailsPane.MessageBoxService.Show(
						ex.Message,
						"Publish Failed",
						MessageBoxButton.OK,
						MessageBoxImage.Error);
					return;
				}
			}

			// Open rule and settings editors must close first. If rules refuse, settings are not
			// tried, and either refusal aborts the deploy.
			if (!this.DetailsPane.CloseAllRules() ||
				!this.DetailsPane.CloseAllSettings())
			{
				return;
			}

			// prevent any settings file saving changes
			var saveSettingsName = this.m_Solution.SettingsFileName;
			// The finally block restores the settings file name even when a publish failure
			// returns early.
			try
			{
				this.m_Solution.SettingsFileName = null;

				foreach (var package in this.SelectedPackages)
				{
					try
					{
						// Packages publish in selection order, and the first failure is reported
						// and skips the rest.
						this.m_DeploymentPublisher.Publish(package.Model, this.PackageOutputFolder);
					}

					catch (Exception ex)
					{
						this.DetailsPane.MessageBoxService.Show(
							ex.Message, 
							"Publish Failed",
							MessageBoxButton.OK, 
							MessageBoxImage.Error);
						return;
					}
				}

			}
			finally
			{
				// restore settings file name
				this.m_Solution.SettingsFileName = saveSettingsName;
			}
		}

		private bool CanDeploy => this.SelectedPackages.Count > 0;

		private void OnSelectedPackagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only selected packages are observed here, so unselected packages' property changes
			// and validation do not reach these handlers.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (DeploymentPackageViewModel package in e.NewItems)
				{
					package.PropertyChanged += this.OnPackagePropertyChanged;
					package.ValidationOccurred += this.OnPackageValidationOccurred;
				}
			}

			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (DeploymentPackageViewModel package in e.OldItems)
				{
					package.PropertyChanged -= this.OnPackagePropertyChanged;
					package.ValidationOccurred -= this.OnPackageValidationOccurred;
				}
			}

			// Raised on every selection change because PackageViewModel depends on the selection
			// count.
			this.OnPropertyChanged(nameof(this.PackageViewModel));
		}

		private void OnPackagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// NameSelection and SelectedFile are view state, so changing them does not mark the
			// deployment changed.
			if (e.PropertyName != "NameSelection" && e.PropertyName != nameof(DeploymentPackageViewModel.SelectedFile))
			{
				this.ChangeState = EnumChanged.HasChanged;
			}
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// Any output-folder change marks the editor changed, including the one made while
			// loading, which LoadDeployment then resets.
			if (propertyName == nameof(this.PackageOutputFolder))
			{
				this.ChangeState = EnumChanged.HasChanged;
			}
		}

		private void LoadDeployment()
		{
			// The deployment file sits beside the settings file with its extension replaced, so
			// Project.settings becomes Project.deployment. A missing file leaves Packages empty.
			var fileName = Path.ChangeExtension(this.m_Solution.SettingsFileName, ".deployment");

			// ReSharper disable once UseNegatedPatternMatching
			if (!File.Exists(fileName))
			{
				return;
			}

			try
			{
				using (var reader = XmlReader.Create(fileName))
				{
					var document = XDocument.Load(reader);

					// ReSharper disable once UseNegatedPatternMatching
					if (document.Root == null)
					{
						return;
					}

					XAttribute attribute;
					// The outputfolder attribute is optional; without it the current folder is
					// kept.
					if ((attribute = document.Root.Attribute("outputfolder")) != null)
					{
						this.PackageOutputFolder = attribute.Value;
					}

					var packages = document.Root?.Element("Packages");
					if (packages != null)
					{
						// Every child element of Packages is handed to the DeploymentPackage
						// constructor, one package each.
						foreach (var item in packages.Elements())
						{
							var package = new DeploymentPackage(item);
							var debugSettings = new DeploymentPackageViewModel(
								this,
								package,
								this.DetailsPane.FileDialogService,
								this.DetailsPane.MessageBoxService,
								this.DetailsPane.ModalDialogService);
							this.Packages.Add(debugSettings);
						}
					}

					// Cleared here because setting PackageOutputFolder above marked the editor
					// changed.
					this.ChangeState = EnumChanged.HasNotChanged;
				}
			}
			catch (Exception ex)
			{
				// Errors are shown, not rethrown, and packages added before the failure stay in
				// the list.
				this.DetailsPane.MessageBoxService.Show(
					UIStrings.UnableToLoadDeployment + "\n" + ExceptionHelper.Messages(ex),
					UIStrings.Deployment,
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}

			// Runs even after a load error, so every loaded package merges inherited files and
			// sorts its files.
			foreach (var package in this.Packages)
			{
				package.MergeInheritedFiles();
				package.Files.Sort();
			}
		}

		private void SaveDeployment()
		{
			// Writes the shape LoadDeployment reads: a Deployment root with an outputfolder
			// attribute and a Packages child with one element per package.
			var packages = new XElement("Packages");
			foreach (var package in this.Packages)
			{
				packages.Add(package.Model.ToXElement());
			}

			var settings = new XElement(
				"Deployment",
				new XAttribute("outputfolder", this.PackageOutputFolder),
				packages);

			try
			{
				// Save failures are reported in a message box and not rethrown, so InternalSave
				// still calls the base save.
				var fileName = Path.ChangeExtension(this.m_Solution.SettingsFileName, ".deployment");
				settings.Save(fileName);
			}
			catch (Exception ex)
			{
				this.DetailsPane.MessageBoxService.Show(
					UIStrings.UnableToSaveDeployment + "\n" + ExceptionHelper.Messages(ex),
					UIStrings.Deployment,
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		public override bool Validate()
		{
			// Every package is validated even after one fails, so each refreshes its own errors.
			var valid = base.Validate();
			foreach (var package in this.Packages)
			{
				if (!package.Validate())
				{
					foreach (var error in package.Errors)
					{
						// All package errors share the single Packages key, so only the last one
						// written survives.
						this.Errors[nameof(this.Packages)] = error.Value;
					}

					valid = false;
				}
			}

			return valid;
		}

		public override bool CanSave
		{
			get
			{
				// Reading CanSave runs a full validation, which refreshes the error entries as a
				// side effect.
				if (!this.Validate())
				{
					return false;
				}

				return base.CanSave;
			}
		}

		private void OnPackageValidationOccurred(object sender, ValidationArgs args)
		{
			// The duplicate-name check needs exactly one selected package; with none or several it
			// adds no error.
			if (this.PackageViewModel == null)
			{
				return;
			}

			foreach (var package in this.Packages)
			{
				// Reports NameIsAlreadyUsed under the Name key as soon as another package has the
				// selected package's name.
				if ((package != this.PackageViewModel) &&
					(package.Name == this.PackageViewModel.Name))
				{
					args.Errors[nameof(this.PackageViewModel.Name)] = UIStrings.NameIsAlreadyUsed;
					break;
				}
			}
		}
		protected override void InternalSave()
		{
			// Writes the .deployment file first, then lets the base class do its own save.
			this.SaveDeployment();
			base.InternalSave();
		}
	}
}
