/*
 * Wraps a DeploymentPackage model for an editing view, exposing its name, description, base
 * package, signing settings, shortcuts and a checkable file tree, and writing each edit straight
 * back to the model. The constructor adds two default shortcuts when the package has none. It then
 * builds the tree under DataPathResolver.BasePath by expanding and checking one node per path
 * segment of each file in package.FileMap. Changing BasedOn unmarks inherited nodes, copies the
 * checked nodes of the named sibling package into this tree and resorts it. Validate delegates to
 * the model, raises ValidationOccurred and refreshes Image when the error count changes.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using DateTime = System.DateTime;

namespace ixrinia.IDE
{
    /// <summary>
    /// Implements IDataValidator over the wrapped model's Errors, so Errors and Image show whatever
    /// the model's dictionary holds at the time of the read.
    /// </summary>
    public class DeploymentPackageViewModel : ObservableObject, IDataValidator
    {
        #region Fields

        /// <summary>
        /// Owning deployment; its Packages list supplies the sibling names for BasedOnPackages and
        /// the base package that MergeInheritedFiles looks up.
        /// </summary>
        private readonly DeploymentDetailsViewModel m_Deployment;
        private readonly DeploymentPackage m_Package;
        private readonly IFileDialogService m_FileDialogService;
        private readonly IMessageBoxService m_MessageBoxService;
        private readonly IModalDialogService m_ModalDialogService;

        private TextSelection m_NameSelection;
        private DesktopShortcut m_SelectedShortcut;
        private DeploymentFileViewModel m_SelectedFile;
        /// <summary>
        /// Plain-text form of the signing password, kept so the SignPassword getter can return it;
        /// the model receives a SecureString built from it. Starts empty, not null.
        /// </summary>
        private string m_UnsecurePassword = string.Empty;

        #endregion

        #region Constructors and parsing

        public DeploymentPackageViewModel(DeploymentDetailsViewModel deployment, DeploymentPackage package, IFileDialogService fileDialogService, IMessageBoxService messageBoxService, IModalDialogService modalDialogService)
        {
            m_Deployment = deployment;
            m_Package= package;
            m_FileDialogService = fileDialogService;            
            m_MessageBoxService = messageBoxService;            
            m_ModalDialogService = modalDialogService;

            // Seeds the defaults only for a package with no shortcuts, so opening a package that
            // already has some leaves its list as it is; this mutates the model during
            // construction.
            if (m_Package.Shortcuts.Count == 0)
            {
                m_Package.AddShortcut(new DesktopShortcut("Smartclient", "", "ixrinia.Client.exe"));
                m_Package.AddShortcut(new DesktopShortcut("Smartframe", "", "ixrinia.Smartframe.exe"));
            }

            // Create a new root node for the package
            string baseDataPath = DataPathResolver.BasePath;
            // The root node stands for the base data folder itself, with root path and file both
            // set to it and flagged as a directory; every mapped file is attached below it.
            var rootNode = new DeploymentFileViewModel(package, baseDataPath, baseDataPath, true);

            // Add selected files to the deployment
            foreach (var pair in package.FileMap)
            {
                // Each FileMap entry holds a list of files, and every file in every list is
                // expanded into the tree, so files that share folders reuse the same intermediate
                // nodes.
                pair.Value.ForEach(value => ExpandAndCheckNode(rootNode, value));
            }

            // Files is a plain auto-property that raises no change notification, so code that
            // alters the tree raises OnPropertyChanged("Files") by hand.
            Files = rootNode;

            // Handle file checking
            Files.PropertyChanged += OnFilesPropertyChanged;

            // Public commands
            BrowseForCertificateCommand = new DelegateCommand(OnBrowseForCertificate);
            AddShortcutCommand = new DelegateCommand(OnAddShortcut);
            EditShortcutCommand = new DelegateCommand(OnEditShortcut);
            DeleteShortcutCommand = new DelegateCommand(OnDeleteShortcut);
            AddFolderCommand = new DelegateCommand(OnAddFolder);
            // The only command given a can-execute predicate; the predicate ignores its parameter
            // and defers to CanRemoveFolder.
            RemoveFolderCommand = new DelegateCommand(p => OnRemoveFolder(), p => CanRemoveFolder);
            ExpandAllCommand = new DelegateCommand(OnExpandAll);
            CollapseAllCommand = new DelegateCommand(OnCollapseAll);
        }

        /// <summary>
        /// Add/check the combination of a root path and w. file to a rootNode, creating nodes if needed
        /// </summary>
        private void ExpandAndCheckNode(DeploymentFileViewModel rootNode, DeploymentPackage.File file)
        {
            string path = file.Filename;
            // The root prefix is compared ignoring case, so only the part below the root is split;
            // a filename outside its root is split whole. E.g. root X\Data and file
            // X\Data\Forms\a.xml leave \Forms\a.xml.
            if (path.StartsWith(file.RootPath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(file.RootPath.Length);
            }

            // Splitting on both separator kinds and dropping empty entries discards the leading
            // separator left after the prefix, so \Forms\a.xml gives [Forms, a.xml].
            var parts = path.Split(new[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            DeploymentFileViewModel node = rootNode;
            // Accumulates the segments walked so far, so each created node gets its path relative
            // to the root, e.g. Forms and then Forms\a.xml.
            List<string> pathParts = new List<string>();
            foreach (var part in parts)
            {
                pathParts.Add(part);

                DeploymentFileViewModel last = node;
                // Children are matched by file name ignoring case; a miss sets node to null, which
                // is why the previous node is kept in last.
                node = node.Children.FirstOrDefault(child => string.Compare(child.FileName, part, StringComparison.OrdinalIgnoreCase) == 0);
                if (node == null)
                {
                    // The flag is true for every segment but the last, matching the directory flag
                    // OnAddFolder passes for folders; e.g. for [Forms, a.xml] Forms gets true and
                    // a.xml gets false.
                    node = last.Add(file.RootPath, System.IO.Path.Combine(pathParts.ToArray()), pathParts.Count != parts.Length);
                }

                // Every node on the path, not just the leaf, is expanded and checked, so each
                // loaded file is visible in the tree.
                node.IsExpanded = true;
                node.IsCheckedImmediate = true;
            }
        }

        #endregion

        #region INotifyPropertyChanged properties

        public DeploymentDetailsViewModel Parent
        {
            get
            {
                return m_Deployment;
            }
        }

        public string BasedOn
        {
            get
            {
                return m_Package.BasedOn;
            }
            set
            {
                // String inequality is ordinal, so a change of case alone still triggers the
                // rebuild; clearing must come before merging so nodes inherited from the old base
                // end up unchecked.
                if (value != m_Package.BasedOn)
                {
                    // The model is updated first because MergeInheritedFiles reads BasedOn back to
                    // find the base package.
                    m_Package.BasedOn = value;

                    // Clear inherited files 
                    ClearInheritedFiles(Files);

                    // Merge the file tree
                    MergeInheritedFiles();
                    // The merge appends new nodes at the end of each child list, so the tree is
                    // sorted afterwards.
                    Files.Sort();

                    OnPropertyChanged("BasedOn");
                    OnPropertyChanged("Files");
                }
            }
        }

        public ObservableCollection<string> BasedOnPackages
        {
            get
            {
                // create a list of other package names
                var packageNames = m_Deployment.Packages
                    .Where(p => p != this)
                    .Select(p => p.Name);

                // A new collection is built on every read from the deployment's packages minus
                // this one, so a package is never offered as its own base and the list does not
                // follow later changes.
                return new ObservableCollection<string>(packageNames);
            }
        }

        public string Description
        {
            get
            {
                return m_Package.Description;
            }
            set
            {
                if (value != m_Package.Description)
                {
                    m_Package.Description = value;

                    OnPropertyChanged("Description");
                }
            }
        }

        public DeploymentFileViewModel Files
        {
            get;
            set;
        }

        public ImageSource Image
        {
            get
            {
                if (Errors.Count > 0)
                {
                    return ResourceHelper.LoadImage("lookErrorImage", "lookDefaultImage");
                }
                else
                {
                    return ResourceHelper.LoadImage("lookPackageImage", "lookDefaultImage");
                }
            }
        }

        public DateTime? LastDeployed
        {
            get
            {
                return m_Package.LastDeployed;
            }
            set
            {
                if (value != m_Package.LastDeployed)
                {
                    m_Package.LastDeployed = value;

                    OnPropertyChanged("LastDeployed");
                    // LastDeployedString is derived from LastDeployed, so a change of one raises
                    // both names.
                    OnPropertyChanged("LastDeployedString");
                }
            }
        }

        public string LastDeployedString
        {
            get
            {
                if (LastDeployed != null)
                {
                    // Formatted with the current culture's default date and time format.
                    return LastDeployed.ToString();

                }
                else
                {
                    // A null date shows the localized never text rather than an empty string.
                    return Resources.UIStrings.Never;
                }
            }
        }

        public DeploymentPackage Model
        {
            get
            {
                return m_Package;
            }
        }

        /// <summary>
        /// The name is what sibling packages list in BasedOnPackages and match in
        /// MergeInheritedFiles; this setter does not touch packages based on the old name.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Package.Name;
            }
            set
            {
                if (value != m_Package.Name)
                {
                    m_Package.Name = value;

                    OnPropertyChanged("Name");
                }
            }
        }

        public TextSelection NameSelection
        {
            get
            {
                return m_NameSelection;
            }
            set
            {
                if (value != m_NameSelection)
                {
                    m_NameSelection = value;
                    OnPropertyChanged("NameSelection");
                }
            }
        }

        public DeploymentFileViewModel SelectedFile
        {
            get
            {
                return m_SelectedFile;
            }
            set
            {
                if (value != m_SelectedFile)
                {
                    m_SelectedFile = value;
                    OnPropertyChanged("SelectedFile");
                }
            }
        }

        public DesktopShortcut SelectedShortcut
        {
            get
            {
                return m_SelectedShortcut;
            }
            set
            {
                if (value != m_SelectedShortcut)
                {
                    m_SelectedShortcut = value;
                    OnPropertyChanged("SelectedShortcut");
                }
            }
        }

        public IList<DesktopShortcut> Shortcuts
        {
            get
            {
                return m_Package.Shortcuts;
            }
        }

        public string SignCertificate
        {
            get
            {
                return m_Package.SignCertificate;
            }
            set
            {
                if (value != m_Package.SignCertificate)
                {
                    m_Package.SignCertificate = value;
                    OnPropertyChanged("SignCertificate");
                }
            }
        }

        public string SignPassword
        {
            get
            {
                return m_UnsecurePassword;
            }
            set
            {
                if (value != m_UnsecurePassword)
                {
                    m_UnsecurePassword = value;
                    // NetworkCredential is used only to turn the plain string into a SecureString
                    // for the model; the user name passed is empty.
                    m_Package.SignPassword = new NetworkCredential(String.Empty, m_UnsecurePassword).SecurePassword;
                    OnPropertyChanged("SignPassword");
                }
            }
        }

        /// <summary>
        /// Read-only here; nothing in this view model sets the model's version.
        /// </summary>
        public string Version
        {
            get
            {
                return m_Package.Version;
            }
        }

        #endregion

        #region Commands

        public DelegateCommand BrowseForCertificateCommand
        {
            get;
            private set;
        }

        public DelegateCommand AddShortcutCommand
        {
            get;
            private set;
        }

        public DelegateCommand EditShortcutCommand
        {
            get;
            private set;
        }

        public DelegateCommand DeleteShortcutCommand
        {
            get;
            private set;
        }

        public DelegateCommand AddFolderCommand
        {
            get;
            private set;
        }

        public DelegateCommand RemoveFolderCommand
        {
            get;
            private set;
        }

        public DelegateCommand ExpandAllCommand
        {
            get;
            private set;
        }

        public DelegateCommand CollapseAllCommand
        {
            get;
            private set;
        }

        #endregion

        #region Command implementations

        void OnBrowseForCertificate()
        {
            // The stored certificate path is made absolute so the dialog can open in that
            // certificate's folder.
            string absoluteValue = DataPathResolver.RelativeToAbsolute(SignCertificate);

            string initalDirectory = System.IO.Path.GetDirectoryName(absoluteValue);
            // The initial file name is a pattern, so the dialog starts listing .cer files while
            // the filters also allow .crt, .pfx and .p12.
            string initalFilename = "*.cer";
            FileDialogFilter[] filters = {
                new FileDialogFilter(Resources.UIStrings.CertificateFilesFilter, "*.cer;*.crt;*.pfx;*.p12"),
                new FileDialogFilter(Resources.UIStrings.AllFilesFilter, "*.*")
            };
            string fileName = m_FileDialogService.ShowOpenDialog(Resources.UIStrings.Certificate, filters, initalFilename, initalDirectory);
            // A null or empty result leaves the current certificate untouched; a chosen path is
            // stored as returned, not converted back to relative.
            if (!String.IsNullOrEmpty(fileName))
            {
                SignCertificate = fileName;
            }
        }

        void OnAddShortcut()
        {
            // The shortcut starts blank and reaches the model only if the dialog returns true;
            // otherwise it is dropped.
            var shortcut = new DesktopShortcut("", "", "");
            var dialog = new DesktopShortcutDialogViewModel(shortcut, m_FileDialogService);
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (m_ModalDialogService.ShowDialog(dialog) == true)
            {
                m_Package.AddShortcut(shortcut);
                OnPropertyChanged("Shortcuts");
            }
        }

        void OnEditShortcut(object obj)
        {
            // The parameter comes from the view; anything that is not a DesktopShortcut, including
            // null, is ignored.
            var shortcut = obj as DesktopShortcut;
            if (shortcut != null)
            {
                // The dialog gets the shortcut object itself rather than a copy; only a true
                // result raises the Shortcuts change.
                var dialog = new DesktopShortcutDialogViewModel(shortcut, m_FileDialogService);
                if (m_ModalDialogService.ShowDialog(dialog) == true)
                {
                    OnPropertyChanged("Shortcuts");
                }
            }
        }

        void OnDeleteShortcut(object obj)
        {
            var shortcut = obj as DesktopShortcut;
            if (shortcut != null)
            {
                m_Package.RemoveShortcut(shortcut);
                OnPropertyChanged("Shortcuts");
            }
        }

        void OnAddFolder()
        {
            string path = DataPathResolver.BasePath;
            // path serves as both the start folder and the out result; it is only used further
            // when the dialog reports success.
            bool result = m_FileDialogService.ShowBrowseFolderDialog(Resources.UIStrings.AddFolderDescription, path, out path);
            if (result)
            {
                // A folder already in the tree is rejected with a message instead of being added a
                // second time.
                if (Files.Contains(path))
                {
                    m_MessageBoxService.Show(Resources.UIStrings.FolderAlreadyInPackage, Resources.UIStrings.AddFolder, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    using (new WaitCursor())
                    {
                        // The folder's parent becomes its root path, so the node's name below the
                        // root is the folder's own name, e.g. X\Data\Forms gets root X\Data.
                        Files.Add(System.IO.Path.GetDirectoryName(path), path, true);
                        OnPropertyChanged("Files");
                    }
                }
            }
        }

        void OnRemoveFolder()
        {
            if (SelectedFile != null)
            {
                using (new WaitCursor())
                {
                    Files.Remove(SelectedFile);
                    OnPropertyChanged("Files");
                }
            }
        }

        /// <summary>
        /// E.g. with root &gt; Forms &gt; a.xml, Forms qualifies if not inherited, a.xml fails
        /// because its parent Forms is not the root, and the root fails the null-parent test.
        /// </summary>
        bool CanRemoveFolder
        {
            get
            {
                // Must have a selection, not a child
                return
                    ((SelectedFile != null) && (SelectedFile.Parent != null)) && // selection and not root
                    (SelectedFile.Parent.IsRoot && (!SelectedFile.IsInherited)); // inherited files can't be removed
            }
        }

        void OnExpandAll()
        {
            using (new WaitCursor())
            {
                Files.ExpandAll();
            }
        }

        void OnCollapseAll()
        {
            using (new WaitCursor())
            {
                Files.CollapseAll();
            }
        }

        private void OnFilesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is attached to the root node only, and only its IsChecked changes are
            // forwarded as a Files change; expansion and other changes are ignored.
            if (e.PropertyName == "IsChecked")
            {
                OnPropertyChanged("Files");
            }
        }

        /// <summary>
        /// Merge based on tree into this package taking 
        /// into account any deleted items and inherited allowed properties
        /// </summary>
        public void MergeInheritedFiles()
        {
            // Nothing is merged without a base name, or when no package in the deployment has that
            // name.
            if (string.IsNullOrEmpty(BasedOn))
            {
                return;
            }

            // The name match is exact and case-sensitive, unlike the ignore-case path matching
            // used for nodes, and the first package with that name is used.
            DeploymentPackageViewModel other = m_Deployment.Packages.FirstOrDefault(x => x.Name == BasedOn);
            if (other == null)
            {
                return;
            }

            // The base package's root node itself is skipped; its children are merged under this
            // package's root.
            foreach (var child in other.Files.Children)
            {
                MergeInheritedFile(Files, child);
            }
        }

        private void MergeInheritedFile(DeploymentFileViewModel parentNode, DeploymentFileViewModel inheritedFile)
        {
            // Nodes are matched on full path ignoring case, so a file this package already has is
            // reused rather than duplicated.
            DeploymentFileViewModel file = parentNode.Children.FirstOrDefault(f => string.Compare(f.FullPath, inheritedFile.FullPath, StringComparison.OrdinalIgnoreCase) == 0);
            if (file == null)
            {
                // A missing node is created for this package's model, copying the inherited node's
                // root, file and directory flag, and is appended unsorted.
                file = new DeploymentFileViewModel(m_Package, inheritedFile.RootPath, inheritedFile.File, inheritedFile.IsDirectory);
                parentNode.Children.Add(file);
            }

            // Every node of the base tree gets a node here, but only those checked in the base are
            // marked inherited, checked and expanded; the rest keep their current state.
            if (inheritedFile.IsChecked) // inherited?
            {
                file.IsInherited = true;
                file.IsCheckedImmediate = true;
                file.IsExpanded = true;
            }

            // Recursion also continues below unchecked nodes, so a checked file under an unchecked
            // folder is still inherited.
            foreach (var child in inheritedFile.Children)
            {
                MergeInheritedFile(file, child);
            }
        }

        private void ClearInheritedFiles(DeploymentFileViewModel parentNode)
        {
            foreach (var file in parentNode.Children)
            {
                // Nodes are only unmarked and unchecked, never removed, so nodes created by an
                // earlier merge stay in the tree unchecked.
                if (file.IsInherited)
                {
                    // NOTE: Always use the file.IsInherited setter not m_IsInherited = <value>
                    file.IsInherited = false;
                    file.IsCheckedImmediate = false;
                }

                // Descends into every node with children, inherited or not, since an inherited
                // file can sit under a folder this package checked itself.
                if (file.Children.Count > 0)
                {
                    ClearInheritedFiles(file);
                }
            }
        }

        #endregion

        #region IDataValidator

        /// <summary>
        /// Errors related to this package or child packages
        /// </summary>
        public IDictionary<string, string> Errors
        {
            get
            {
                return m_Package.Errors;
            }
        }

        /// <summary>
        /// Event to invoke when validation happens
        /// </summary>
        public event EventHandler<ValidationArgs> ValidationOccurred;

        /// <summary>
        /// Validate this object and return true for valid
        /// </summary>
        public bool Validate()
        {
            // The count is taken before validating so a change in the number of errors can be
            // detected afterwards; replacing errors while keeping the same count does not refresh
            // Image.
            int count = m_Package.Errors.Count;
            bool valid = m_Package.Validate();

            // Trigger event
            var handler = ValidationOccurred;
            if (handler != null )
            {
                // Listeners receive the model's error dictionary itself, after validation has run.
                handler(this, new ValidationArgs(Errors));
            }

            // Update image if errors occur or clear.
            if (count != Errors.Count)
            {
                OnPropertyChanged("Image");
            }

            return valid;
        }
        #endregion
    }
}
