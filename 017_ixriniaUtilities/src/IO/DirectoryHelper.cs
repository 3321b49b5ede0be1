using System.IO;
using System.Collections.Generic;

namespace ixrinia.Utilities.IO
{
	/// <summary>
	/// Implements directory helpers.
	/// </summary>
	public class DirectoryHelper : IDirectoryHelper
	{
		/// <summary>
		/// Used to get the parent directory given the directory path.
		/// </summary>
		/// <param name="path">The path to this directory.</param>
		/// <returns>The parent.</returns>
		public string GetParent(string path)
		{
			// Directory.GetParent returns null for a root path, and reading FullName on it then
			// throws.
			return Directory.GetParent(path).FullName;
		}

		/// <summary>
		/// Creates a directory.
		/// </summary>
		/// <param name="path">The directory path to be added.</param>
		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Deletes a directory.
		/// </summary>
		/// <param name="path">The directory to be removed.</param>
		/// <param name="recursive">True if recursive, False otherwise.</param>
		public void Delete(string path, bool recursive)
		{
			Directory.Delete(path, recursive);
		}

		/// <summary>
		/// Checks if a directory exists.
		/// </summary>
		/// <param name="path">The directory to be queried.</param>
		/// <returns>True if it exists, False otherwise.</returns>
		public bool Exists(string path)
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// Used to enumerate directories for the given path.
		/// </summary>
		/// <param name="path">The path to be enumerated.</param>
		/// <returns>A list of subdirectories.</returns>
		public IEnumerable<string> EnumerateDirectories(string path)
		{
			return Directory.EnumerateDirectories(path);
		}

		/// <summary>
		/// Used to enumerate files for the given path.
		/// </summary>
		/// <param name="path">The path to be enumerated.</param>
		/// <returns>A list of files.</returns>
		public IEnumerable<string> EnumerateFiles(string path)
		{
			// Only the top level is listed, not subdirectories.
			return Directory.EnumerateFiles(path);

		}

		/// <summary>
		/// Creates a temporary directory and returns a <see cref="TemporaryDirectory"/>.
		/// </summary>
		/// <param name="path">Receives the path of the temporary directory.</param>
		/// <returns>A <see cref="TemporaryDirectory"/>.</returns>
		public System.IDisposable CreateTempDirectory(out string path)
		{
			// The directory is created here; disposing the result deletes it with all its
			// contents.
			var tempDirectory = new TemporaryDirectory();
			path = tempDirectory.DirectoryName;
			return tempDirectory;
		}

		/// <summary>
		/// Copies all of the contents of a directory.
		/// </summary>
		/// <param name="sourcePath">The source directory.</param>
		/// <param name="desinationPath">The destination directory</param>
		public void CopyDirectory(string sourcePath, string desinationPath)
		{
			CopyDirectory(sourcePath, desinationPath, true);
		}

		private void CopyDirectory(string sourcePath, string desinationPath, bool copySubDirs)
		{
			var dir = new DirectoryInfo(sourcePath);
			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcePath);
			}

			// Subdirectories are listed before anything is copied, so a destination inside the
			// source is not copied into itself on this pass.
			var dirs = dir.GetDirectories();

			// If the destination directory doesn't exist, create it
			if (!Directory.Exists(desinationPath))
			{
				Directory.CreateDirectory(desinationPath);
			}

			var files = dir.GetFiles();
			foreach (var file in files)
			{
				var destPath = Path.Combine(desinationPath, file.Name);
				// Existing files at the destination are overwritten.
				file.CopyTo(destPath, true);
			}

			// recursive
			if (copySubDirs)
			{
				foreach (var subDir in dirs)
				{
					var subDirDest = Path.Combine(desinationPath, subDir.Name);
					CopyDirectory(subDir.FullName, subDirDest, copySubDirs);
				}
			}
		}
	}
}
