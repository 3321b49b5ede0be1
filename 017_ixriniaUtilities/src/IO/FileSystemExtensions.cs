using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Utilities.IO
{
	/// <summary>
	/// Provides extensions for various file system functions.
	/// </summary>
	public static class FileSystemExtensions
	{
		/// <summary>
		/// Enables the enumeration of both possible cases:
		/// A given path that enumerates both files and directories
		/// or a path that to a specific file.
		/// </summary>
		/// <param name="fileSystem">The file system access for the path.</param>
		/// <param name="path">The path to be enumerated.</param>
		/// <returns>An <see cref="IEnumerable{T}"/> container of strings that refer to paths
		/// of files and/or directories.</returns>
		public static IEnumerable<string> EnumerateFileSystemEntries(this IFileSystem fileSystem,
			string path)
		{
			// Files are listed first, then directories, and only the top level of each.
			return fileSystem.EnumerateFiles(path).Concat(fileSystem.EnumerateDirectories(path));
		}
	}
}
