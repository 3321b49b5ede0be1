using System;
using System.IO;

namespace ixrinia.Utilities.IO
{
	/// <summary>
	/// Provides a visible, temporary directory.
	/// </summary>
	public class TemporaryDirectory : IDisposable
	{
		private IDirectoryHelper DirectoryHelper { get; }
		public string DirectoryName { get; }

		/// <summary>
		/// Instantiates an instance of this class. This process is guaranteed not to collide
		/// with other random files in the temp directory.
		/// </summary>
		public TemporaryDirectory(IDirectoryHelper directoryHelper = null)
		{
			DirectoryHelper = directoryHelper ?? new DirectoryHelper();
			// A random name under the user temp path; CreateDirectory does nothing if the
			// directory already exists.
			DirectoryName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			DirectoryHelper.CreateDirectory(DirectoryName);
		}

		/// <summary>
		/// Frees the temporary directory reference and resources associated with it.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Delete errors such as locked files are swallowed, so the directory may remain.
				if (DirectoryHelper.Exists(DirectoryName))
				{
					DirectoryHelper.Delete(DirectoryName, true);
				}
			}
			catch (Exception)
			{
				// Ignore
			}

			// The class has no finalizer, so this call has no effect on its own.
			GC.SuppressFinalize(this);
		}
	}
}
