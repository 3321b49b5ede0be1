using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace ixrinia.Utilities.IO
{
	/// <summary>
	/// Simple wrapper class check memory mapped files.
	/// </summary>
	public class MemoryMappedFileProvider : IMemoryMappedFileProvider
	{
		/// <summary>
		/// Used to open an existing memory mapped file.
		/// </summary>
		/// <param name="name">The name for the specified memory mapped file.</param>
		/// <param name="rights">Must specify an existing memory mapped files.</param>
		/// <returns>An <see cref="IMemoryMappedFile"/> interface pointer.</returns>
		public IMemoryMappedFile OpenExisting(string name, MemoryMappedFileRights rights)
		{
			// This throws if no mapping with that name exists.
			return new MemoryMappedFileWrapper(MemoryMappedFile.OpenExisting(name, rights));
		}

		/// <summary>
		/// Used to create or open the specified memory mapped file.
		/// </summary>
		/// <param name="name">The name for the memory mapped file.</param>
		/// <param name="capacity">The capacity for the memory mapped file in bytes.</param>
		/// <param name="access">The requested access; the file is always opened for read and write.</param>
		/// <returns>An <see cref="IMemoryMappedFile"/> interface.</returns>
		public IMemoryMappedFile CreateOrOpen(string name, long capacity, MemoryMappedFileAccess access)
		{
			// Only the current user gets full control of a new mapping.
			var systemMemoryMapSecurity = new MemoryMappedFileSecurity();
			systemMemoryMapSecurity
				.AddAccessRule(new AccessRule<MemoryMappedFileRights>(
					GetCurrentUserSid(),
					MemoryMappedFileRights.FullControl,
					AccessControlType.Allow)
				);

			// The access parameter is ignored; the mapping is always created ReadWrite and its
			// handle is inheritable by child processes.
			return new MemoryMappedFileWrapper(MemoryMappedFile.CreateOrOpen(name, capacity,
				MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, systemMemoryMapSecurity,
				HandleInheritability.Inheritable));
		}

		private static SecurityIdentifier GetCurrentUserSid()
		{
			using (var identity = WindowsIdentity.GetCurrent())
			{
				// The SID is read before the identity is disposed.
				return identity.User;
			}
		}

		/// <summary>
		/// Simple wrapper class to look for a memory mapped file.
		/// </summary>
		private class MemoryMappedFileWrapper : IMemoryMappedFile
		{
			#region Fields

			private readonly MemoryMappedFile m_MemoryMappedFile;

			#endregion

			/// <summary>
			/// Instantiates an instance of this class.
			/// </summary>
			/// <param name="memoryMappedFile">A given memory mapped file.</param>
			public MemoryMappedFileWrapper(MemoryMappedFile memoryMappedFile)
			{
				m_MemoryMappedFile = memoryMappedFile;
			}

			/// <summary>
			/// Used to create a stream to the memory mapped file.
			/// </summary>
			/// <returns>A <see cref="Stream"/> instance.</returns>
			public Stream CreateViewStream()
			{
				return m_MemoryMappedFile.CreateViewStream();
			}

			/// <summary>
			/// Implements disposable.
			/// </summary>
			public void Dispose()
			{
				// Disposing the wrapper releases the mapping; view streams the caller created must
				// be disposed separately.
				m_MemoryMappedFile?.Dispose();
			}
		}
	}
}
