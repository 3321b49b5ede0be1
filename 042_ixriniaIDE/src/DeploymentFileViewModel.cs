/*
 * Builds a tree of view models over files and directories on disk, used to choose which files go
 * into a DeploymentPackage. A node's children are read from the file system the first time
 * Children is read. Checking a node spreads down through its whole subtree and up to its non-root
 * ancestors. Only file nodes write to the package, through AddFile or RemoveFile whenever their
 * checked state changes. Every property change is also raised again on the root, so a listener on
 * the root hears changes from anywhere in the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	[DebuggerDisplay("{FullPath}")]
	public class DeploymentFileViewModel : ObservableObject
	{
		private readonly DeploymentPackage m_DeploymentPackage;
		private ObservableCollection<DeploymentFileViewModel> m_Children;
		private bool m_IsChecked;
		private bool m_IsExpanded;
		private bool m_IsInherited;
		public DeploymentFileViewModel(DeploymentPackage deploymentPackage, String rootPath, String file, Boolean isDirectory, DeploymentFileViewModel parent = null)
		{
			this.m_DeploymentPackage = deploymentPackage;
			this.File = file;
			this.RootPath = rootPath;
			this.IsDirectory = isDirectory;
			this.Parent = parent;
		}

		public String File { get; }

		public DeploymentFileViewModel Parent { get; }
		public String RootPath { get; }

		public String FileName => Path.GetFileName(this.File);

		/// <summary>
		/// When File is already absolute, Path.Combine returns it unchanged and RootPath is
		/// ignored.
		/// </summary>
		public String FullPath => System.IO.Path.Combine(this.RootPath, this.File);

		public ObservableCollection<DeploymentFileViewModel> Children
		{
			get
			{
				// Built once on first read from the disk entries under File and then kept, so
				// later disk changes are not seen; only Add and Remove change it afterwards. For a
				// file node or a missing directory it is an empty collection, never null.
				return m_Children ??
				       (m_Children =
					       new ObservableCollection<DeploymentFileViewModel>(GetChildFiles(this.File).Select(
						       value => new DeploymentFileViewModel(this.m_DeploymentPackage, this.RootPath,
							       value.Item1, value.Item2, this))));
			}
		}

		/// <summary>
		/// Yields each entry directly under the directory, with a flag saying whether that entry is
		/// itself a directory. An ordinary file or a missing path yields nothing, and as an
		/// iterator it touches the disk only when enumerated.
		/// </summary>
		private static IEnumerable<ValueTuple<string, bool>> GetChildFiles(string directory)
		{
			if (Directory.Exists(directory))
			{
				var fileSystemEntries = Directory.EnumerateFileSystemEntries(directory);

				foreach (var entry in fileSystemEntries)
				{
					yield return
						new ValueTuple<string, bool>(entry, Directory.Exists(entry));
				}
			}
		}

		/// <summary>
		/// Picks an image from three switches: external or not, expanded (folders only), and
		/// checked, where an unchecked node gets the Hidden variant. For example, an expanded,
		/// checked, non-external folder gives lookFolderOpenImage; lookDefaultImage is passed as
		/// the fallback name.
		/// </summary>
		public ImageSource Icon
		{
			get
			{
				string resourceName;

				if (this.IsDirectory)
				{
					if (this.IsExternal)
					{
						if (this.m_IsExpanded)
							resourceName = this.IsChecked ? "lookFolderExternalOpenImage" : "lookFolderExternalOpenHiddenImage";
						else
							resourceName = this.IsChecked ? "lookFolderExternalImage" : "lookFolderExternalHiddenImage";
					}
					else if (this.m_IsExpanded)
						resourceName = this.IsChecked ? "lookFolderOpenImage" : "lookFolderOpenHiddenImage";
					else
						resourceName = this.IsChecked ? "lookFolderImage" : "lookFolderHiddenImage";
				}
				else if (this.IsExternal)
				{
					resourceName = this.IsChecked ? "lookDocumentExternalImage" : "lookDocumentExternalHiddenImage";
				}
				else
				{
					resourceName = this.IsChecked ? "lookDocumentImage" : "lookDocumentHiddenImage";
				}

				return ResourceHelper.LoadImage(resourceName, "lookDefaultImage");
			}
		}

		/// <summary>
		/// Changes cascade through the tree, while IsCheckedImmediate changes only this node.
		/// </summary>
		public bool IsChecked
		{
			get => this.IsCheckedImmediate;
			set
			{
				if (value != this.IsCheckedImmediate)
				{
					this.IsCheckedImmediate = value;

					if (value)
					{
						// Checking marks each ancestor below the root without cascading to the
						// ancestors' other children; unchecking leaves ancestors as they are.
						var parent = this.Parent;
						while (parent != null && !parent.IsRoot)
						{
							parent.IsCheckedImmediate = true;
							parent = parent.Parent;
						}
					}

					// Reading Children loads child nodes from disk if needed, so the value reaches
					// the whole directory subtree, each child recursing through this setter.
					if (this.Children != null)
						foreach (var child in this.Children)
							child.IsChecked = value;
				}
			}
		}

		public bool IsCheckedImmediate
		{
			get => this.m_IsChecked;
			set
			{
				// The package is updated only when SetProperty reports a change, which also raises
				// IsChecked and Icon.
				if (this.SetProperty(ref this.m_IsChecked, value, nameof(this.IsChecked), nameof(this.Icon)))
					if (!this.IsDirectory)
					{
						// Directories never touch the package, and an inherited file is removed
						// even when checked, so only checked, non-inherited files get added.
						if (value && !this.IsInherited)
							this.m_DeploymentPackage.AddFile(this.RootPath, this.File);
						else
							this.m_DeploymentPackage.RemoveFile(this.RootPath, this.File);
					}
			}
		}

		public bool IsDirectory { get; }

		public bool IsExpanded
		{
			get => this.m_IsExpanded;
			set => this.SetProperty(ref this.m_IsExpanded, value, nameof(this.IsExpanded), nameof(this.Icon));
		}

		/// <summary>
		/// The root always counts as external. Another node is internal when its RootPath equals
		/// DataPathResolver.BasePath ignoring case, and otherwise takes its parent's answer, which
		/// ends at the root as true.
		/// </summary>
		public bool IsExternal
		{
			get
			{
				if (this.IsRoot)
					return true;

				if (String.Compare(this.RootPath, DataPathResolver.BasePath, StringComparison.OrdinalIgnoreCase) == 0)
					return false;

				return this.Parent.IsExternal;
			}
		}

		public bool IsInherited
		{
			get => this.m_IsInherited;
			set => this.SetProperty(ref this.m_IsInherited, value, nameof(this.IsInherited), nameof(this.IsNotInherited));
		}

		public bool IsNotInherited => !this.IsInherited;

		public bool IsRoot => this.Parent == null;

		public DeploymentFileViewModel Add(string rootPath, String file, Boolean isDirectory)
		{
			// A rooted file is kept as given; a relative one is joined to rootPath under the root,
			// or to this node's File below it, e.g. "a.dll" under File "C:\app" gives
			// "C:\app\a.dll".
			var resolvedFile = Path.IsPathRooted(file) ? file : Path.Combine(this.IsRoot ? rootPath : this.File, file);
			var deploymentFileViewModel = new DeploymentFileViewModel(this.m_DeploymentPackage, rootPath, resolvedFile, isDirectory, this);
			this.Children.Add(deploymentFileViewModel);
			return deploymentFileViewModel;
		}

		public DeploymentFileViewModel Add(String file, Boolean isDirectory)
		{
			return this.Add(this.RootPath, file, isDirectory);
		}

		public void Remove(DeploymentFileViewModel file)
		{
			// Only loaded children are searched, so unopened directories are not read from disk;
			// matching is by reference.
			if (this.m_Children != null)
				foreach (var child in this.m_Children)
				{
					if (child == file)
					{
						this.m_Children.Remove(file);
						// Returning right after the removal keeps the foreach from continuing over
						// a collection that has just changed.
						return;
					}

					child.Remove(file);
				}
		}

		/// <summary>
		/// Compares folder with File ignoring case, skipping the root's own File, then recurses
		/// through loaded children only.
		/// </summary>
		public Boolean Contains(String folder)
		{
			if (!this.IsRoot &&
			    String.Compare(folder, this.File, StringComparison.OrdinalIgnoreCase) == 0)
				return true;

			if (this.m_Children != null && this.m_Children.Any(x => x.Contains(folder)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only loaded children are visited, so nodes never opened stay unloaded.
		/// </summary>
		public void ExpandAll()
		{
			this.IsExpanded = true;

			if (this.m_Children != null)
				foreach (var child in this.m_Children)
					child.ExpandAll();
		}

		public void CollapseAll()
		{
			this.IsExpanded = false;

			if (this.m_Children != null)
				foreach (var child in this.m_Children)
					child.CollapseAll();
		}

		public void Sort()
		{
			if (m_Children != null)
			{
				// Checked entries come first, then by name. The collection is reordered in place,
				// so bound views keep the same instance.
				var sorted = this.m_Children.OrderBy(x => !x.IsChecked).ThenBy(x => x.FileName).ToList();
				// Each item is moved into its sorted slot. E.g. [b, a] with only a checked sorts
				// to [a, b]: a moves from 1 to 0, then b is already at 1.
				for (var i = 0; i < sorted.Count; i++)
				{
					var oldIndex = this.m_Children.IndexOf(sorted[i]);
					if (oldIndex != i)
						this.m_Children.Move(oldIndex, i);
				}
				foreach (var child in m_Children)
					child.Sort();
			}
		}

		/// <summary>
		/// The root has no Parent, so the chain stops there. Intermediate nodes do not receive a
		/// descendant's change.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (this.Parent != null)
			{
				var root = this;
				while (root.Parent != null)
					root = root.Parent;

				root.OnPropertyChanged(propertyName);
			}
		}
	}
}
