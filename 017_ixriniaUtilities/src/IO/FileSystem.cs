using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Utilities.IO
{
	/// <summary>
	/// Implements a <see cref="IFileHelper"/> and <see cref="IDirectoryHelper"/>.
	/// </summary>
	public class FileSystem : IFileSystem
	{
		/// <summary>
		/// These static helpers are shared by all instances; they hold no state.
		/// </summary>
		private static DirectoryHelper DirectoryHelper { get; } = new DirectoryHelper();
		private static FileHelper FileHelper { get; } = new FileHelper();

		/// <summary>
		/// Checks the existence of a file or directory by the given path/name.
		/// </summary>
		/// <param name="path">The path/name to check for existence.</param>
		/// <returns>True if it exists, False otherwise.</returns>
		public bool Exists(string path)
		{
			// Directories are checked first; the result is true for either kind.
			return DirectoryExists(path) || FileExists(path);
		}

		/// <summary>
		/// Explicity implements <see cref="IDirectoryHelper.Exists"/>. 
		/// </summary>
		/// <param name="path">The path/name to check for existence.</param>
		/// <returns>True if it exists, False otherwise.</returns>
		bool IDirectoryHelper.Exists(string path)
		{
			// Through IDirectoryHelper, Exists checks directories only, unlike the public Exists.
			return DirectoryExists(path);
		}

		/// <summary>
		/// Opens a file stream.
		/// </summary>
		/// <param name="path">The path to the file.</param>
		/// <param name="mode">The file mode.</param>
		/// <param name="access">The access required.</param>
		/// <returns>The <see cref="FileStream"/>.</returns>
		public FileStream Open(string path, FileMode mode, FileAccess access = FileAccess.ReadWrite)
		{
			return FileHelper.Open(path, mode, access);
		}

		/// <summary>
		/// Copies a file from one destination to another.
		/// </summary>
		/// <param name="sourceFileName">The source file.</param>
		/// <param name="destinationFileName">A destination file.</param>
		/// <param name="overwrite">If true. overwrite the destinaiton file.</param>
		public void Copy(string sourceFileName, string destinationFileName, bool overwrite = false)
		{
			FileHelper.Copy(sourceFileName, destinationFileName, overwrite);
		}

		/// <summary>
		/// Deletes a file.
		/// </summary>
		/// <param name="path">The path to the file.</param>
		public void Delete(string path)
		{
			FileHelper.Delete(path);
		}

		/// <summary>
		/// Deletes a directory.
		/// </summary>
		/// <param name="path">The directory to be removed.</param>
		/// <param name="recursive">True if recursive, False otherwise.</param>
		public void Delete(string path, bool recursive)
		{
			// This overload works on directories, and the one-argument Delete works on files.
			DirectoryHelper.Delete(path, recursive);
		}

		/// <summary>
		/// Used to enumerate directories for the given path.
		/// </summary>
		/// <param name="path">The path to be enumerated.</param>
		/// <returns>A list of subdirectories.</returns>
		public IEnumerable<string> EnumerateDirectories(string path)
		{
			return DirectoryHelper.EnumerateDirectories(path);
		}

		/// <summary>
		/// Used to enumerate files for the given path.
		/// </summary>
		/// <param name="path">The path to be enumerated.</param>
		/// <returns>A list of files.</returns>
		public IEnumerable<string> EnumerateFiles(string path)
		{
			return DirectoryHelper.EnumerateFiles(path);

		}

		/// <summary>
		/// Used to get the parent directory given the directory path.
		/// </summary>
		/// <param name="path">The path to this directory.</param>
		/// <returns>The parent.</returns>
		public string GetParent(string path)
		{
			return DirectoryHelper.GetParent(path);
		}

		/// <summary>
		/// Creates a directory.
		/// </summary>
		/// <param name="path">The directory path to be added.</param>
		public void CreateDirectory(string path)
		{
			DirectoryHelper.CreateDirectory(path);
		}

		/// <summary>
		/// Creates a temporary directory and returns a <see cref="TemporaryDirectory"/>.
		/// </summary>
		/// <param name="path">A path object specified.</param>
		/// <returns>A <see cref="TemporaryDirectory"/>.</returns>
		public System.IDisposable CreateTempDirectory(out string path)
		{
			return DirectoryHelper.CreateTempDirectory(out path);
		}

		/// <summary>
		/// Copies all of the contents of a directory.
		/// </summary>
		/// <param name="sourcePath">The source directory.</param>
		/// <param name="destinationPath">The destination directory</param>
		public void CopyDirectory(string sourcePath, string destinationPath)
		{
			DirectoryHelper.CopyDirectory(sourcePath, destinationPath);
		}

		/// <summary>
		/// Explicitly implements<see cref="IFileHelper.Exists"/>.
		/// </summary>
		/// <param name="path">The directory path to be checked.</param>
		/// <returns>True if it exists, False otherwise.</returns>
		bool IFileHelper.Exists(string path)
		{
			// Through IFileHelper, Exists checks files only.
			return FileExists(path);
		}

		/// <summary>
		/// Used to inspect the existence of a file rather than a directory.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <returns>True if the file exists, False otherwise.</returns>
		public bool FileExists(string path)
		{
			return FileHelper.Exists(path);
		}

		/// <summary>
		/// Used to inspect the existence of a directory rather than a file.
		/// </summary>
		/// <param name="path">The file directory.</param>
		/// <returns>True if the file exists, False otherwise.</returns>
		public bool DirectoryExists(string path)
		{
			return DirectoryHelper.Exists(path);
		}

		public IFileSystemWatcher CreateWatcher(string path, NotifyFilters notifyFilter, string filter = "",
			bool includeSubdirectories = true)
		{
			// The watcher starts with events off until EnableRaisingEvents is set.
			return new FileSystemWatcherWrapper(path, notifyFilter, filter, includeSubdirectories);
		}

		private class FileSystemWatcherWrapper : IFileSystemWatcher
		{
			private FileSystemWatcher FileSystemWatcher { get; }

			public FileSystemWatcherWrapper(string path, NotifyFilters notifyFilter, string filter, bool includeSubdirectories)
			{
				FileSystemWatcher = new FileSystemWatcher(path)
				{
					NotifyFilter = notifyFilter,
					IncludeSubdirectories = includeSubdirectories
				};

				// A blank filter leaves the watcher's default filter in place.
				if (!string.IsNullOrWhiteSpace(filter))
				{
					FileSystemWatcher.Filter = filter;
				}
			}

			public void Dispose()
			{
				FileSystemWatcher.Dispose();
			}

			public bool EnableRaisingEvents
			{
				get => FileSystemWatcher.EnableRaisingEvents;
				set => FileSystemWatcher.EnableRaisingEvents = value;
			}

			public event FileSystemEventHandler Deleted
			{
				add => FileSystemWatcher.Deleted += value;
				remove => FileSystemWatcher.Deleted -= value;
			}

			public event FileSystemEventHandler Created
			{
				add => FileSystemWatcher.Created += value;
				remove => FileSystemWatcher.Created -= value;
			}

			public event FileSystemEventHandler Changed
			{
				add => FileSystemWatcher.Changed += value;
				remove => FileSystemWatcher.Changed -= value;
			}

			public event RenamedEventHandler Renamed
			{
				add => FileSystemWatcher.Renamed += value;
				remove => FileSystemWatcher.Renamed -= value;
			}

			public event ErrorEventHandler Error
			{
				add => FileSystemWatcher.Error += value;
				remove => FileSystemWatcher.Error -= value;
			}
		}
	}
}
