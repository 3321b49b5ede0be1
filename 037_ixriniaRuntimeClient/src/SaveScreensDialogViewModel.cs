namespace ixrinia.RuntimeClient
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using ixrinia.Resources;
	using Utilities;
	using Utilities.UI;

	/// <summary>
	/// Every change to the directory or file name revalidates; Save is enabled only for a rooted
	/// path with no errors.
	/// </summary>
	public class SaveScreensDialogViewModel : ObservableObject, IDataValidator
	{
		IFileDialogService FileDialogService { get; }

		private bool? m_DialogResult;

		/// <summary> The value a modal window returns when closed. </summary>
		public bool? DialogResult
		{
			get
			{
				return m_DialogResult;
			}
			set
			{
				SetProperty(ref m_DialogResult, value);
			}
		}

		/// <summary>
		/// FilePath is empty when either part holds illegal characters, and an empty path is not
		/// rooted, so Save stays disabled.
		/// </summary>
		private bool CanSave => (Path.IsPathRooted(FilePath) && Errors.Count == 0);

		/// <summary>
		/// Must have a root (cannot be relative).
		/// </summary>
		public string FileDirectory
		{
			get { return m_FileDirectory; }
			set
			{
				if (value != m_FileDirectory)
				{
					m_FileDirectory = value;
					Validate();
					OnPropertyChanged(nameof(FileDirectory));
				}
			}
		}

		/// <summary>
		/// Cannot contain invalid file characters.
		/// </summary>
		public string FileName
		{
			// With auto-save on, the name is generated from the directory and extension and the
			// typed name is ignored.
			get { return AutoSaveScreen ? ixrinia.RuntimeClient.Helpers.SaveScreenHelper.NextFileName(FileDirectory, FileExt) : m_FileName; }
			set
			{
				// Compares against the getter, so with auto-save on the stored name only changes
				// when the value differs from the generated name.
				if (value != FileName)
				{
					m_FileName = value;
					Validate();
					OnPropertyChanged(nameof(FileName));
				}
			}
		}

		/// <summary>
		/// Filename to be saved. Ensures the file name has the expected extension.
		/// </summary>
		public string SaveFileName
		{
			get
			{
				// Example with the default ".nl": "a" gives "a.nl", "a.txt" gives "a.txt.nl", and
				// "a.nl" is kept as it is.
				if (!Path.HasExtension(FileName)) return Path.ChangeExtension(FileName, FileExt);
				if (Path.GetExtension(FileName) != FileExt) return FileName + FileExt;
				return FileName;
			}
		}

		public string FilePath
		{
			get
			{
				// Return empty path if either path has illegal characters
				if (AnyPathHasIllegalCharacters(FileDirectory) || AnyFileNameHasIllegalCharacters(FileName)) return string.Empty;
				return Path.Combine(FileDirectory, FileName);
			}
		}

		public string FileExt
		{
			// Falls back to ".nl" while no extension has been set.
			get { return m_FileExt ?? ".nl"; }
			set
			{
				// Raises FileName as well, because the auto-saved name depends on the extension.
				SetProperty(ref m_FileExt, value, nameof(FileExt), nameof(FileName));
			}
		}

		public bool AutoSaveScreen
		{
			get { return m_AutoSaveScreen; }
			set
			{
				if (value != m_AutoSaveScreen)
				{
					m_AutoSaveScreen = value;
					// Only FileName is raised; the setter stores the flag without revalidating.
					OnPropertyChanged(nameof(FileName));
				}
			}
		}

		public bool NotifySaveScreen { get; set; }

		private string m_FileName = "Save.nl";
		private string m_FileDirectory = ixrinia.Utilities.DataPathResolver.BasePath;
		private string m_FileExt;
		private bool m_AutoSaveScreen = false;

		/// <summary>
		/// Browse command.
		/// </summary>
		public DelegateCommand Browse { get; }

		/// <summary>
		/// Save command.
		/// </summary>
		public DelegateCommand Save { get; }

		#region IDataValidator Members

		public IDictionary<string, string> Errors { get; } = new Dictionary<string, string>();

		#endregion

		public SaveScreensDialogViewModel(IFileDialogService fileDialogService, string defaultName = null)
		{
			FileDialogService = fileDialogService;

			#region Setup default filename

			// Illegal characters are stripped before the extension is forced to ".nl", so the
			// default name passes the file-name check.
			if (!String.IsNullOrEmpty(defaultName))
			{
				// remove illegal chars
				var invalidChars = Path.GetInvalidFileNameChars();
				defaultName = new String(defaultName.Where(c => !invalidChars.Contains(c)).ToArray());
				FileName = Path.ChangeExtension(defaultName, ".nl");
			}

			#endregion

			Save = new DelegateCommand(
			() =>
			{
				DialogResult = true;
			},
			() =>
			{
				return CanSave;
			});

			Browse = new DelegateCommand(ExecuteBrowse);
		}

		private void ExecuteBrowse()
		{
			// The folder picker always opens at the base path rather than the current directory.
			if (FileDialogService.ShowBrowseFolderDialog(UIStrings.BrowseForFolder, DataPathResolver.BasePath, out var path))
			{
				FileDirectory = path;
			}
		}

		public bool Validate()
		{
			Errors.Clear();

			// Checks the directory on disk at each validation, so a folder removed after it was
			// typed becomes an error on the next change.
			if (!Directory.Exists(FileDirectory)) Errors[nameof(FileDirectory)] = UIStrings.InvalidDirectory;
			if (string.IsNullOrEmpty(FileName) || AnyFileNameHasIllegalCharacters(FileName)) Errors[nameof(FileName)] = UIStrings.InvalidFilename;

			OnValidated();

			return Errors.Any() == false;
		}

		#region Events

		public event EventHandler<ValidationArgs> ValidationOccurred;

		private void OnValidated()
		{
			ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));
		}

		#endregion

		#region private functions

		/// <summary>
		/// Returns true if the file name contains illegal file name characters.
		/// </summary>
		private static bool AnyFileNameHasIllegalCharacters(string path)
		{
			return path.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
		}

		/// <summary>
		/// Returns true if the path contains illegal path characters.
		/// </summary>
		private static bool AnyPathHasIllegalCharacters(string path)
		{
			// Wildcards are checked separately because '*' and '?' are not in the invalid path
			// characters.
			return path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || AnyPathHasWildCardCharacters(path);
		}

		/// <summary>
		/// Returns true if the path contains wildcard characters.
		/// </summary>
		private static bool AnyPathHasWildCardCharacters(string path, int startIndex = 0)
		{
			for (var i = startIndex; i < path.Length; i++)
			{
				var c = path[i];
				if (c == '*' || c == '?') return true;
			}

			return false;
		}

		#endregion
	}
}
