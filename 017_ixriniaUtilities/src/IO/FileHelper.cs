using System.IO;

namespace ixrinia.Utilities.IO
{
	/// <summary>
	/// Implements file helpers.
	/// </summary>
	public class FileHelper : IFileHelper
	{
		/// <summary>
		/// Checks if a file exists.
		/// </summary>
		/// <param name="path">The file to be queried.</param>
		/// <returns>True if it exists, False otherwise.</returns>
		public bool Exists(string path)
		{
			return File.Exists(path);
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
			// Without an access argument the file opens for ReadWrite, and it fails on a read-only
			// file.
			return File.Open(path, mode, access);
		}

		/// <summary>
		/// Copies a file from one destination to another.
		/// </summary>
		/// <param name="sourceFileName">The source file.</param>
		/// <param name="destinationFileName">A destination file.</param>
		/// <param name="overwrite">If true. overwrite the destinaiton file.</param>
		public void Copy(string sourceFileName, string destinationFileName, bool overwrite = false)
		{
			// By default the copy throws if the destination exists.
			File.Copy(sourceFileName, destinationFileName, overwrite);
		}

		/// <summary>
		/// Deletes a file.
		/// </summary>
		/// <param name="path">The path to the file.</param>
		public void Delete(string path)
		{
			// File.Delete does not throw if the file is missing.
			File.Delete(path);
		}
	}
}
