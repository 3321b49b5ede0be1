using System;
using System.Text;
using System.Collections.Generic;
using ixrinia.CIndex.PInvoke;

namespace ixrinia.CIndex
{
	#region CIndexDatabase

	/// <summary>
	/// This class is the User Interface (UI) to CIndex.DLL.  It provides the functionality for the primitives found in CIndex.DLL.
	/// This version has been created specifically for accessing databases through folders and names.
	/// <para/>
	/// After an instance of this class has been created (which opens a database file) you can perform operations on a record.
	/// If a field of the record is being important to your application, then you should have your record contain member variables
	/// that keep track of the values. One time you should "save" this record include these "values" as the record is saved into the database
	/// and then after you have read the record back in, you can modify the important member variables with the values you just read.
	/// That way you don't have to reread the data from the database just to find the value of a certain field.  If you are implementing
	///  a record that may grow very large, you might consider the self-tracking of the member variables into the record.
	/// </summary>
	public class CIndexDatabase : IDisposable
	{
		/// <summary>
		/// Native handle from CIndexStubs.Open. NULL (IntPtr.Zero) means closed, and every public
		/// operation checks for it through ThrowOnCIndexDatabaseDisposed.
		/// </summary>
		IntPtr m_hCIndex;
		String m_DatabaseFileName;
		/// <summary>
		/// All native calls are serialized on this monitor. C# lock is re-entrant on the same
		/// thread, which is why helpers such as ReadRecord can call Find and Read while already
		/// holding it.
		/// </summary>
		object m_LockObject;
		/// <summary>
		/// Escalation decides whether a read-only handle may be closed and reopened writable for a
		/// write. The usage count tracks outstanding write users: the first increment from zero may
		/// reopen writable, and the decrement from one reopens read-only.
		/// </summary>
		bool m_WriteEscalationEnabled;
		int m_WriteUsageCount;
		/// <summary>
		/// Remembered from the last Open so that Reopen during escalation keeps the same
		/// file-locking choice.
		/// </summary>
		LockFileOptions m_LockFileOptions;
		/// <summary>
		/// Native booleans come back as int; Convert and IsCIndexDatabase compare against these.
		/// </summary>
		const int TRUE = 1;
		const int FALSE = 0;

		/// <summary>
		/// Engine error codes as returned by LastError. The Find methods treat NLCDE_NOTFOUND as a
		/// normal false result instead of throwing.
		/// </summary>
		public const int NLCDE_OK = 0;
		public const int NLCDE_NOTFOUND = 1;
		public const int NLCDE_NOMEMORY = 2;
		public const int NLCDE_CREATEFAILED = 3;
		public const int NLCDE_OPENFAILED = 4;
		public const int NLCDE_CLOSEFAILED = 5;
		public const int NLCDE_READFAILED = 6;
		public const int NLCDE_READFIRSTFAILED = 7;
		public const int NLCDE_READNEXTFAILED = 8;
		public const int NLCDE_WRITEFAILED = 9;
		public const int NLCDE_DEFLATEFAILED = 10;
		public const int NLCDE_INFLATEFAILED = 11;
		public const int NLCDE_BADPARM = 12;
		public const int NLCDE_OLDVER = 13;
		public const int NLCDE_LOCKFAILED = 14;
		public const int NLCDE_UNLOCKFAILED = 15;
		public const int NLCDE_CHECKFAILED = 16;
		public const int NLCDE_REBUILDFAILED = 17;
		public const int NLCDE_INVALIDFILE = 18;
		public const int NLCDE_SHARING_VIOLATION = 19;
		public const int NLCDE_FLUSHFAILED = 20;

		/// <summary>
		/// Separate numbering starting at 100, but it is not the NLCDE code plus 100 throughout.
		/// NLCDE_WRITEFAILED 9 pairs with 109, yet NLCDE_BADPARM 12 pairs with IDS_NLCDBBADPARM
		/// 110, and DEFLATE/INFLATE have no entries.
		/// </summary>
		public const int IDS_NLCDBOK = 100;
		public const int IDS_NLCDBNOTFOUND = 101;
		public const int IDS_NLCDBNOMEMORY = 102;
		public const int IDS_NLCDBCREATEFAILED = 103;
		public const int IDS_NLCDBOPENFAILED = 104;
		public const int IDS_NLCDBCLOSEFAILED = 105;
		public const int IDS_NLCDBREADFAILED = 106;
		public const int IDS_NLCDBREADFIRSTFAILED = 107;
		public const int IDS_NLCDBREADNEXTFAILED = 108;
		public const int IDS_NLCDBWRITEFAILED = 109;
		public const int IDS_NLCDBBADPARM = 110;
		public const int IDS_NLCDBOLDVER = 111;
		public const int IDS_NLCDBLOCKFAILED = 112;
		public const int IDS_NLCDBUNLOCKFAILED = 113;
		public const int IDS_NLCDBCHECKFAILED = 114;
		public const int IDS_NLCDBREBUILDFAILED = 115;
		public const int IDS_NLCDBINVALIDFILE = 116;
		public const int IDS_NLCDBUNKNOWN = 117;
		public const int IDS_NLCDBSHARINGVIOLATION = 118;
		public const int IDS_NLCDBFLUSHFAILED = 119;

		/// <summary>
		/// NULL is the constant for the static FIELD that is defined in C# .NET CLR. The meaning
		/// and usage is similar in C++ as it is in C#.
		/// </summary>
		public static IntPtr NULL = IntPtr.Zero;

		/// <summary>
		/// Asks only for the code: an empty builder with size 0, so no message text is copied.
		/// </summary>
		private static int GetLastCIndexError(IntPtr hdb)
		{
			return CIndexStubs.LastError(hdb, new StringBuilder(), 0);
		}

		private static string GetLastCIndexErrorMessage(IntPtr hdb)
		{
			// The buffer capacity and the size argument are both 200 and must change together, so
			// the size passed always matches the buffer given.
			StringBuilder sErrMsg = new StringBuilder(200);
			CIndexStubs.LastError(hdb, sErrMsg, 200);
			return sErrMsg.ToString();
		}

		/// <summary>
		/// Constructor attempts to open a database so we can access a record in it.
		/// </summary>
		/// <param name="file">String path to an existing CIndexDatabase file that can be "opened".</param>
		/// <param name="lockFile">FLAG to indicate if the database file shold be opened while defending against other simultaneous access to the database file.</param>
		public CIndexDatabase(String file, LockFileOptions lockFile)
		{
			// Open locks m_LockObject, and locking a null reference throws ArgumentNullException,
			// so the lock object must exist before Open is called.
			m_LockObject = new object(); // <-- Need this here or Open(file,...) will crash!!
			m_WriteUsageCount = 0;
			// This overload always opens read-only with escalation off. A write then throws
			// InvalidOperationException unless the engine reports the file as opened for write or
			// WriteEscalationEnabled is set first.
			m_WriteEscalationEnabled = false;
			Open(file, lockFile, FileOptions.OpenFileAsReadOnly);
		}

		/// <summary>
		/// Constructor attempts to open a database so we can access a record in it.
		/// </summary>
		/// <param name="file">String path to an existing CIndexDatabase file that can be "opened".</param>
		/// <param name="lockFile">FLAG to indicate if the database file shold be opened while defending against other simultaneous access to the database file.</param>
		/// <param name="readOnly">FLAG to indicate if database should be opened in "read-only" fashion</param>
		public CIndexDatabase(String file, LockFileOptions lockFile, FileOptions readOnly)
		{
			m_LockObject = new object(); // <-- Need this here or Open(file,...) will crash!!
			m_WriteUsageCount = 0;
			m_WriteEscalationEnabled = false;
			Open(file, lockFile, readOnly);
			// Open already turns escalation on for a writable open. Starting the count at 1 keeps
			// the handle writable: a write moves it to 2 and back to 1, and only a decrement from
			// 1 reopens read-only.
			if (readOnly == FileOptions.OpenFileAsWritable)
			{
				m_WriteEscalationEnabled = true;
				m_WriteUsageCount = 1;
			}
		}

		/// <summary>
		/// Class destructor which guarantees that the database is closed.
		/// </summary>
		~CIndexDatabase()
		{
			// Does nothing when the handle is already NULL.
			Dispose();
		}

		/// <summary>
		/// IDisposable implementation.
		/// </summary>
		public void Dispose()
		{
			// Zeroing the handle makes a second Dispose do nothing and makes later calls throw
			// ObjectDisposedException.
			if (NULL != m_hCIndex)
			{
				lock (m_LockObject)
				{
					CIndexStubs.Close(m_hCIndex);
					m_hCIndex = new IntPtr(0);
				}
			}
		}

		/// <summary>
		/// This static member function returns an instance of this CIndexDatabase class.
		/// </summary>
		/// <param name="file">Name of the CIndexDatabase file.  If the file doesn't exist it will be created.</param>
		public static void Create(string file)
		{
			// The engine signals failure with 0. The exception carries NLCDE_CREATEFAILED because
			// there is no handle to ask for the last error.
			if (CIndexStubs.Create(file) == 0)
				throw new CIndexException(NLCDE_CREATEFAILED, StringResources.IDS_CREATEFAILED);
		}

		/// <summary>
		/// Convert the old database file format into a new format.
		/// </summary>
		/// <param name="oldFile">String path to existing database that you want to convert to a new format.</param>
		/// <param name="newFile">String path to new database format that you want to be created.</param>
		/// <returns>Return true when conversion is succesful.</returns>
		public static bool Convert(String oldFile, String newFile)
		{
			// Convert oldFile to newFile.
			return (TRUE == CIndexStubs.Convert(oldFile, newFile));
		}

		/// <summary>
		/// Checks to see if the file is a valid CIndex database fileariables
		/// </summary>
		/// <returns>Return true if the file is valid</returns>
		public static bool IsCIndexDatabase(String file)
		{
			// Only an exact 1 counts as valid; any other value reads as false.
			return (TRUE == CIndexStubs.IsCIndexPC(file));
		}

		/// <summary>
		/// Checks to see if the CIndexDatabase fle can be opened.
		/// </summary>
		/// <param name="file">String path to an existing CIndexDatabase file that can be "opened".</param>
		/// <param name="lockFile">FLAG to indicate if the database file shold be opened while defending against other simultaneous access to the database file.</param>
		/// <returns>Return true if the file could be opened or false otherwise.</returns>
		public static bool TryOpen(String file, LockFileOptions lockFile)
		{
			bool tested = false;
			// This overload always probes read-only. The handle is closed at once, so the result
			// only reflects the state at the moment of the call.
			IntPtr handle = CIndexStubs.Open(file, (lockFile == LockFileOptions.LockFile)? true:false, true);
			if (NULL != handle)
			{
				CIndexStubs.Close(handle);
				tested = true;
			}
			return tested;
		}

		/// <summary>
		/// Checks to see if the CIndexDatabase fle can be opened.
		/// </summary>
		/// <param name="file">String path to an existing CIndexDatabase file that can be "opened".</param>
		/// <param name="lockFile">FLAG to indicate if the database file shold be opened while defending against other simultaneous access to the database file.</param>
		/// <param name="readOnly">FLAG to indicate if database should be opened in "read-only" fashion</param>
		/// <returns>Return true if the file could be opened or false otherwise.</returns>
		public static bool TryOpen(String file, LockFileOptions lockFile, FileOptions readOnly)
		{
			bool tested = false;
			IntPtr handle = CIndexStubs.Open(file, (lockFile == LockFileOptions.LockFile) ? true : false, (readOnly == FileOptions.OpenFileAsReadOnly) ? true : false);
			if (NULL != handle)
			{
				CIndexStubs.Close(handle);
				tested = true;
			}
			return tested;
		}

		/// <summary>
		/// Calls the low level CIndex primitive Flush().
		/// </summary>
		public void Flush()
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Flush signals failure with 0, so the error code and message are then fetched
				// from the same handle.
				if (CIndexStubs.Flush(m_hCIndex) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// Test to see if write operations are allowed on the opened database.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				lock (m_LockObject)
				{
					ThrowOnCIndexDatabaseDisposed();

					// The return value alone cannot show a failure here, so LastError is checked
					// separately; any nonzero code throws.
					bool isTrue = (CIndexStubs.IsReadOnly(m_hCIndex) == TRUE);
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					
					return isTrue;
				}
			}
		}

		/// <summary>
		/// Test to see if write operation are allowed on the opened database.  This also mean
		/// true if WriteEscalation is enabled and ReadOnly is false but doesn't require reopening
		/// the database file.
		/// </summary>
		public bool IsWritable
		{
			// Also true for a read-only handle when escalation is enabled, because a write will
			// reopen the file first. Throws ObjectDisposedException through IsReadOnly once
			// disposed.
			get
			{
				// return true when read/write is allowed and/or write escalation is enabled
                return (!IsReadOnly || WriteEscalationEnabled);
			}
		}
		/// <summary>
		/// Test to see if the opened database was opened for read/write access.  This is different
		/// than the Write Escalation since that can happen when the database was originally opened for read only access
		/// and the user did an operation that "modified/deleted/inserted" a record.  The WriteEscalation handles all of
		/// the details of closing the database and reopening as writable. This property would return
		/// true if the database file was originally opened for read/write access which failed due to
		/// another application's possesion of the file.
		/// This property returns true if the database wasn't able to be opened for write access
		/// and instead was opened for read only access; the user can retry until opening the database
		/// for write access succeeds.
		/// </summary>
		public bool WasOpenedForWrite
		{
            get
			{
                lock (m_LockObject)
                {
                    ThrowOnCIndexDatabaseDisposed();
                    // Only an exact 1 from the engine counts as true.
                    return (TRUE == CIndexStubs.WasOpenedForWrite(m_hCIndex));
                }
			}
		}

		/// <summary>
		/// This property holds the count of the number of activities that are trying to write
		/// to this CIndexDatabase before it has been open in write mode.  The reason this info
		/// is needed is that as these calls are made they need to know if the database has
		/// to be closed and reopened before the writing operation can be completed.
		/// </summary>
		public int WriteUsageCount
		{
			// Read without the lock, so the value may be stale while another thread is inside a
			// write.
			get { return m_WriteUsageCount; }
		}

		/// <summary>
		/// Enable/disable CIndexDatabase automatic close and reopen so that writing to the
		/// CIndexDatabase is possible.
		/// </summary>
		public bool WriteEscalationEnabled
		{
			// Consulted only when the count is zero and the file was not opened for write, so
			// changing it has no effect on a handle already escalated. Open sets it back to true
			// on every writable open, including escalation reopens.
			set {
				lock (m_LockObject)
				{
					if (m_WriteEscalationEnabled != value)
					{
						m_WriteEscalationEnabled = value;
					}
				}
			}
			get { return m_WriteEscalationEnabled; }
		}

		/// <summary>
		/// This property returns the path to the CIndexDatabase file.
		/// </summary>
		public string FileName
		{
			get { return m_DatabaseFileName; }
		}

		/// <summary>
		/// Calls the low level CIndex primitive UniqueNum().
		/// </summary>
		public int UniqueNum()
		{		
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// The number is requested inside write usage, so a read-only file is escalated
				// before the call and returned to read-only afterwards.
				using (new ScopeWriteUsage(this))
				{
					int x = CIndexStubs.UniqueNum(m_hCIndex);
					// The returned number carries no failure marker, so failure is detected
					// through LastError.
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));

					return x;
				}
			}
		}

		/// <summary>
		/// This is a "wrapper" around the CIndex primitive CreateKey().  It returns the string representation of
		/// the created key.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] to insert the key into.</param>
		/// <param name="insertAfter">You can specify a null pointer to insert the key to the beginning index, or a valid key to insert after.</param>
		public string CreateKey(int iIndex, string insertAfter)
		{
			// Key buffer of 256 characters; the engine writes the new key into it.
			StringBuilder newKey = new StringBuilder(256);
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				using (new ScopeWriteUsage(this))
				{

					// insertAfter may be null to place the key at the start of the index.
					if (CIndexStubs.CreateKey(m_hCIndex, iIndex, insertAfter, newKey) == 0)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
				}
			}
			return newKey.ToString();
		}

		/// <summary>
		/// Changes the key of the current record
		/// </summary>
		/// <param name="iIndex">Which index [0-15] to insert the key into.</param>
		/// <param name="oldKey">String which is the old key value of the record</param>
		/// <param name="newKey">String which is the new key value of the record</param>
		public void ChangeKey(int iIndex, String oldKey, String newKey)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				using (new ScopeWriteUsage(this))
				{
					if (CIndexStubs.ChangeKey(m_hCIndex, iIndex, oldKey, newKey) == 0)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
				}
			}
		}

		/// <summary>
		/// This is an overloaded version of the Insert(int,string,byte[],out bool) method.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] where the key and record should be attached.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <param name="bytes">The record being inserted.</param>
		public void Insert(int iIndex, String key, byte[] bytes)
		{
			// The too-big flag is discarded, so a caller of this overload cannot tell whether the
			// record exceeded the size limit.
			bool bTooBig = false;
			Insert(iIndex, key, bytes, out bTooBig);
		}

		/// <summary>
		/// This method calls the low level CIndex primitive Insert().
		/// </summary>
		/// <param name="iIndex">Which index [0-15] where the key and record should be attached.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <param name="bytes">The record being inserted.</param>
		/// <param name="bTooBig">Out variable that is True when the record was too big to be inserted. Record considered too big if greater than 65520 bytes.</param>
		public void Insert(int iIndex, String key, byte[] bytes, out bool bTooBig)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				using (new ScopeWriteUsage(this))
				{
					bool bAmnt = false;
					int iStatus = 0;

					// bytes must not be null, because bytes.Length throws NullReferenceException
					// first. An empty record is passed as null with length 0.
					if (bytes.Length == 0)
						iStatus = CIndexStubs.Insert(m_hCIndex, iIndex, key, null, 0, out bAmnt);
					else
						iStatus = CIndexStubs.Insert(m_hCIndex, iIndex, key, bytes, bytes.Length, out bAmnt);

					if (iStatus == 0)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));

					// Reached only after a successful insert; on failure the method throws before
					// this point.
					bTooBig = bAmnt;
				}
			}
		}

		/// <summary>
		/// This method calls the low level CIndex primitive Update().
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to update.</param>
		/// <param name="bytes">The new record that will replace the old one.</param>
		public void Update(int iIndex, byte[] bytes)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// This method does not raise the write usage count itself; UpdateRecord wraps it
				// in one. bytes must not be null.
				if (CIndexStubs.Update(m_hCIndex, iIndex, bytes, bytes.Length) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// This method calls the low level CIndex primitive Length().
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to know how big it is.</param>
		/// <param name="ignoreCompression">Set to true to return raw length.  Set to false to return the database internal length (which could include compression).</param>
		/// <returns>The size of the record at the current position. If the databse was internally compressed it will return the number of compressed bytes. To get the rawLength instead set ignoreCompression to true.</returns>
		public int Length(int iIndex,  bool ignoreCompression = false)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// ignoreCompression selects RawLength; otherwise the stored, possibly compressed
				// length is returned.
				int length = (ignoreCompression) ? CIndexStubs.RawLength(m_hCIndex, iIndex) : CIndexStubs.Length(m_hCIndex, iIndex);

				// A zero length can be a real empty record, so errors are detected through
				// LastError.
				if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));

				return length;
			}
		}

		/// <summary>
		/// Method for reading the record, but not directly calling CIndex.  It calls Length first to determine the size of the record.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to read.</param>
		/// <returns>The byte[] is the record.  MUST be cast as the underlying record structure.</returns>
		public byte[] Read(int iIndex) // Use this one instead of the other one.
		{
			// Length and Read are separate locked calls. The cursor set by an earlier Find or
			// FindNext decides which record both of them see.
			int iLength = Length(iIndex, false);
			return Read(iIndex, iLength);
		}

		/// <summary>
		/// Method for reading the record.  This method creates a byte[] of the appropriate size, which should be small.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to read.</param>
		/// <param name="iLength">Size of the record.  This should take less typically that 64K bytes.</param>
		/// <returns>The byte[] is the record.  MUST be cast as the underlying record structure.</returns>
		public byte[] Read(int iIndex, int iLength) // Use it this way if you know the size.
		{
			// A zero length returns an empty array without calling the engine.
			byte[] bytes = new byte[iLength];
			if (iLength > 0)
			{
				Read(iIndex, bytes, iLength);
			}
			return bytes;
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive Read().
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to read.</param>
		/// <param name="bytes">Byte array as into which we place the record.  This array needs to be sized to the record's size before calling Read().</param>
		/// <param name="iLength">Size of the record.</param>
		public void Read(int iIndex, byte[] bytes, int iLength) // Direct piping to CIndex.Read
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				// bytes must hold at least iLength bytes, since the engine writes into it.
				if (CIndexStubs.Read(m_hCIndex, iIndex, bytes, iLength) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive Delete().
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to delete.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		public void Delete(int iIndex, String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Checked before escalation, so a bad key never triggers a reopen. The exception
				// carries NLCDE_BADPARM.
				if (String.IsNullOrEmpty(key))
					throw new CIndexException(NLCDE_BADPARM, "The key cannot be null or empty.");
			
				using (new ScopeWriteUsage(this))
				{
					if (CIndexStubs.Delete(m_hCIndex, iIndex, key) == 0)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
				}
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive Find().
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to find.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <returns>Returns true if the record was found.</returns>
		public bool Find(int iIndex, String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				if (CIndexStubs.Find(m_hCIndex, iIndex, key) == 0)
				{
					// A key that is not found is a normal false; any other engine error throws.
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_NOTFOUND)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Enumeration type that defines the values of E_NearestResult.
		/// </summary>
		public enum FindNearestResult
		{
			/// <summary>
			/// The result from FindNearest was a direct match with the key value.
			/// </summary>
			KEY_MATCH,

			/// <summary>
			/// The result from FindNearest was close, but the record internally stored key was really greater than the key sought.
			/// </summary>
			KEY_GREATER,

			/// <summary>
			/// The result from FindNearest was that the key value was not found in the current index.
			/// </summary>
			KEY_NOTFOUND,

			/// <summary>
			/// The names the repository and change management use for the same results. Error
			/// stands for the engine's failed search, which FindNearest throws instead of returning.
			/// </summary>
			EXACT_MATCH = KEY_MATCH,
			found_approx_greater = KEY_GREATER,
			More = KEY_GREATER,
			Error = 3
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive FindNearest().  FindNearest differs from Find in that
		/// it places the cursor at the not-found spot if result==FindNearestResult.KEY_NOTFOUND.  This means that even if the result==KEY_NOTFOUND
		/// there will be a current record in the database for reading, writing or deleting.
		/// </summary>
		/// <param name="iIndex">Which index to attempt the find nearest on.</param>
		/// <param name="key">The key string to look for in the iIndex database.</param>
		/// <returns>Returns the status of the FindNearest result. You can check to see
		/// if it is a perfect key match (FindNearestResult.KEY_MATCH) or a close match (FindNearestResult.KEY_GREATER)
		/// No matter what, the current cursor will be either at the [insertion-point for the key] OR
		/// NULL and empty if the index was empty.
		/// </returns>
		public FindNearestResult FindNearest(int iIndex, String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				CIndexStubs.FindNearestResult findResult = CIndexStubs.FindNearest(m_hCIndex, iIndex, key);
				// FIND_FAILED throws, and the remaining values map one to one.
				if (findResult == CIndexStubs.FindNearestResult.FIND_FAILED)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));

				switch (findResult)
				{
					case CIndexStubs.FindNearestResult.FIND_KEYMATCH: return FindNearestResult.KEY_MATCH;	// Perfect key match was found.
					case CIndexStubs.FindNearestResult.FIND_GREATER: return FindNearestResult.KEY_GREATER;	// The keys weren't perfect match, so the cursor was placed at insertion point and you are given the option of reading, isnerting, deleting there.
					case CIndexStubs.FindNearestResult.FIND_NOTFOUND: return FindNearestResult.KEY_NOTFOUND;	// No key match found and there's no insertion point as the database is empty.
				}
				// Reached only for a native value outside the three mapped cases.
				throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive FindFirst().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns>Returns true if find first was successful.</returns>
		public bool FindFirst(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.FindFirst(m_hCIndex, iIndex) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_NOTFOUND)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive FindLast().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns>Returns true if find last was successful.</returns>
		public bool FindLast(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.FindLast(m_hCIndex, iIndex) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_NOTFOUND)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive FindNext().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns>Returns true if find next was successful.</returns>
		public bool FindNext(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				
				if (CIndexStubs.FindNext(m_hCIndex, iIndex) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_NOTFOUND)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive FindPrevious().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns>Returns true if find previous was successful.</returns>
		public bool FindPrevious(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.FindPrevious(m_hCIndex, iIndex) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_NOTFOUND)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive CurKey().
		/// <para/>
		/// This method should be called after calling FindFirst() or FindNext() methods to find what the key belonging to the 
		/// record is.  It can also be called after Update() or Insert() methods to find the key that was operated on.
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns>Key as a string.</returns>
		public string CurrentKey(int iIndex)
		{
			StringBuilder sKey = new StringBuilder(256);
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Key buffer of 256 characters, as in CreateKey.
				if (CIndexStubs.CurKey(m_hCIndex, iIndex, sKey) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
			return sKey.ToString();
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive Lock().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		public void Lock(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.Lock(m_hCIndex, iIndex) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive Unlock().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		public void Unlock(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.Unlock(m_hCIndex, iIndex) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive IsLocked().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns></returns>
		public bool IsLocked(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Zero means either not locked or an error; a LastError of 0 tells the two apart.
				if (CIndexStubs.IsLocked(m_hCIndex, iIndex) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive IsLockedByUs().
		/// </summary>
		/// <param name="iIndex">Which index the key/record is contained.</param>
		/// <returns></returns>
		public bool IsLockedByUs(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.IsLockedByUs(m_hCIndex, iIndex) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive SemLock().
		/// </summary>
		/// <param name="key">The key string to look for in Merged index (16) key values.</param>
		public void SemLock(String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				// The count is raised before the native lock and lowered only by SemUnlock, so the
				// file stays writable while a semaphore lock is held.
				IncrementWriteUsageCount();

				if (CIndexStubs.SemLock(m_hCIndex, key) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive SemUnlock().
		/// </summary>
		/// <param name="key">The key string to look for in Merged index (16) key values.</param>
		public void SemUnlock(String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.SemUnlock(m_hCIndex, key) == 0)
					throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));

				// Lowered only after the native unlock succeeds; if the unlock throws, the count
				// stays raised.
				DecrementWriteUsageCount();
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive IsSemLocked().
		/// </summary>
		/// <param name="key">The key string to look for in Merged index (16) key values.</param>
		/// <returns></returns>
		public bool IsSemLocked(String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.IsSemLocked(m_hCIndex, key) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This is the method for directly calling the CIndex primitive IsSemLockedByUs().
		/// </summary>
		/// <param name="key">The key string to look for in Merged index (16) key values.</param>
		/// <returns></returns>
		public bool IsSemLockedByUs(String key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				if (CIndexStubs.IsSemLockedByUs(m_hCIndex, key) == 0)
				{
					if (CIndexStubs.LastError(m_hCIndex, new StringBuilder(), 0) != NLCDE_OK)
						throw new CIndexException(GetLastCIndexError(m_hCIndex), GetLastCIndexErrorMessage(m_hCIndex));
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// This overloaded method is very convenient.  What it does is call the CIndex Find method,
		/// and then if found it calls the generic CIndex Read method.  It will return null if CIndex Find method
		/// is unsuccessful.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to read.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <returns>Returns the byte[] record.</returns>
		public byte[] ReadRecord(int iIndex, string key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Find and Read run under one lock hold, so no other thread can move the cursor
				// between them. Returns null when the key is not found.
				if (Find(iIndex, key) == false)
					return null;
				else
					return Read(iIndex);
			}
		}

		/// <summary>
		/// This utility method reads all the records in an index and places them into a Dictionary
		/// whose key points to the record bytes.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to read.</param>
		/// <returns>Returns a Dictionary of the recrods in the index.</returns>
		public Dictionary<string, byte[]> ReadRecords(int iIndex)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				Dictionary<string, byte[]> records = new Dictionary<string, byte[]>();
				// An empty index returns an empty dictionary, not null.
				if (FindFirst(iIndex) == false)
					return records;

				byte[] bytes;
				do
				{
					bytes = Read(iIndex);
					// Dictionary.Add throws ArgumentException if the engine yields the same key
					// twice. The loop ends when FindNext returns false.
					if (bytes != null)
						records.Add(CurrentKey(iIndex), Read(iIndex));
				}
				while (FindNext(iIndex));
				return records;
			}
		}

		/// <summary>
		/// This overloaded method is very convenient.  What it does is call the CIndex Find method,
		/// and then if found it calls the generic CIndex Read method.  It will return null if CIndex Find method
		/// is unsuccessful.  This is the preferred way to update a record, as this method handles auto-escalation of read to read/write.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] currently holding the record we want to read.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <param name="record">Byte array holding the new record that will be saved in its stead.</param>
		public void UpdateRecord(int iIndex, string key, byte[] record)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Escalation comes before Find because a reopen closes the handle, so the cursor
				// must be positioned on the writable handle. The finally releases the count even
				// when the key is missing or Update throws.
				IncrementWriteUsageCount();
				try
				{
					// A missing key returns silently and nothing is inserted.
					if (Find(iIndex, key) == false)
						return;

					Update(iIndex, record);
				}
				finally
				{
					DecrementWriteUsageCount();
				}
			}
		}

		/// <summary>
		/// This method allows you to lock a key/record (record pair) so that others can no longer write to it.
		/// This method handles the escalation to read/write only if Lock is possible.  Other applications plus
		/// CIndex see locked records as having precedence over read-only access.  The record will remain locked until
		/// the lock count is depleted via CIndexDatabase.UnlockRecord() or CIndexDatabse.UnlockAll.  In the case where this database was
		/// the only open database of its type (possibly the only insternce in any of the running applications) then
		/// the database will escalate back to read only access.
		/// <para/>
		/// Lock count means the number of times the Lock method was called.  When you unlock lockcount-1 times the database
		/// is still locked.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] that you want to lock the key/record combo into.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		public void LockRecord(int iIndex, string key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();

				// Same order as UpdateRecord: escalate first, then Find on the reopened handle.
				// After a successful lock the count stays raised, so the file remains writable
				// until UnlockRecord.
				IncrementWriteUsageCount();
				if (Find(iIndex, key) == false)
				{
					// When the key is not found, the count goes back to its prior value.
					DecrementWriteUsageCount();
					return;
				}
				Lock(iIndex);
			}
		}

		/// <summary>
		/// This method allows you to decrement the lock count by one in the key/record (record pair).
		/// As long as others didn't lock the record a complete number of times, then the record remains
		/// locked and no other applications can update the record.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] that you want to unlock the key/record combo into.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		public void UnlockRecord(int iIndex, string key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				// Does nothing unless some write usage is outstanding.
				if (WriteUsageCount > 0)
				{
					// Unlock on the writable handle first, as SemUnlock does: lowering the count
					// to zero reopens the file read-only. A missing key leaves the count as it is.
					if (Find(iIndex, key) == false)
						return;
					Unlock(iIndex);
					DecrementWriteUsageCount();
				}
			}
		}

		/// <summary>
		/// This method determines if the key/record is already locked.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] that you want to test for the key/record lock.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <returns></returns>
		public bool IsRecordLocked(int iIndex, string key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				if (Find(iIndex, key) == false)
					return false;

				return IsLocked(iIndex);
			}
		}

		/// <summary>
		/// Returns true if the key/record is already locked by us.
		/// </summary>
		/// <param name="iIndex">Which index [0-15] that you want test for the key/record lock.</param>
		/// <param name="key">Null terminated string that is the key associated with the record.</param>
		/// <returns></returns>
		public bool IsRecordLockedByUs(int iIndex, string key)
		{
			lock (m_LockObject)
			{
				ThrowOnCIndexDatabaseDisposed();
				if (Find(iIndex, key) == false)
					return false;

				return IsLockedByUs(iIndex);
			}
		}
		/// <summary>
		/// Typically the constructor is called to initialize this instance. Call this method if the database
		/// needs to be opened after the instance is first created. This method is useful in cases
		/// where the caller figures out what the database name is at a later time AND it is useful
		/// for opening a database if an existing one has been closed. After the call to Close you
		/// could call Open on the existing database in order to regain access to it.
		/// </summary>
		/// <param name="file">The folder location and database name to use for what should now be your database.</param>
		/// <param name="lockFile">ENUM flag indicating if you want to lock the database file when you "Open()" it. If you open locked, you must close it the same for future opens.</param>
		/// <param name="readOnly">ENUM flag indicating if you want to opeen this database for read-only operation.  This is a performance consideration since writable files are not looked up in the global sharing logic.</param>
		public void Open(string file, LockFileOptions lockFile, FileOptions readOnly)
		{
			lock (m_LockObject)
			{
				// Name and options are stored before the open attempt, so a later Reopen uses them
				// even if this open fails.
				m_DatabaseFileName = file;
				m_LockFileOptions = lockFile;
				// Escalation is switched on for every writable open, including the reopen done by
				// IncrementWriteUsageCount, and is never switched off here.
				if (readOnly == FileOptions.OpenFileAsWritable)
					m_WriteEscalationEnabled = true;
				// A failed open leaves the handle NULL, so later calls throw
				// ObjectDisposedException until an Open succeeds.
				m_hCIndex = CIndexStubs.Open(file, (LockFileOptions.LockFile == lockFile), (FileOptions.OpenFileAsReadOnly == readOnly));
				if (NULL == m_hCIndex)
					throw new CIndexException(NLCDE_OPENFAILED, StringResources.IDS_OPENFAILED);
			}
		}

		/// <summary>
		/// Method for switching database from read-only to read/write and/or disk sharing to non-sharing and vice-versa.
		/// </summary>
		/// <param name="lockFile">ENUM flag indicating if you want to lock the database file when you "Open()" it. If you open locked, you must close it the same for future opens.</param>
		/// <param name="readOnly">ENUM flag indicating if you want to opeen this database for read-only operation.  This is a performance consideration since writable files are not looked up in the global sharing logic.</param>
		public void Reopen(LockFileOptions lockFile, FileOptions readOnly)
		{
			lock (m_LockObject)
			{
				// A NULL handle skips the close, so Reopen also works after a failed open.
				if (NULL != m_hCIndex)
				{
					lock (m_LockObject)
					{
						CIndexStubs.Close(m_hCIndex);
						m_hCIndex = NULL;
					}
				}
				// Reopen keeps the last file name; only access mode and file locking can change.
				Open(m_DatabaseFileName, lockFile, readOnly);
			}
		}

		/// <summary>
		/// Ensures that the CIndexDatabase object has not been destructed.
		/// </summary>
		public void ThrowOnCIndexDatabaseDisposed()
		{
			if (NULL == m_hCIndex)
			{
				// The message names the type and the file, so the closed instance can be
				// identified.
				throw new ObjectDisposedException(String.Format("{0}: {1}", typeof(CIndexDatabase).ToString(), m_DatabaseFileName));
			}
		}

		/// <summary>
		/// Sees if the write escalation is enabled, and if so then figures out if the database should be closed and opened for write operations.
		/// When you are doing possible write operations then the CIndexDatabase.Insert, CIndexDatabase.Update, or CIndexDatabase.Delete methods
		/// call IncrementWriteUsageCount() followed by the low level operation and then call DecrementWriteUsageCount() when they are done.
		/// </summary>
		public void IncrementWriteUsageCount()
		{
			lock (m_LockObject)
			{
				// Only the first write user can trigger a reopen; later ones share the handle that
				// is already writable. A file the engine reports as opened for write is never
				// reopened here.
				if (m_WriteUsageCount == 0 && !WasOpenedForWrite)
				{
					if (!m_WriteEscalationEnabled)
						throw new InvalidOperationException("Cannot write to the CIndexDatabase because write escalation isn't enabled.");

					// If Reopen throws, the count is not raised, because the increment comes after
					// it.
					Reopen(m_LockFileOptions, FileOptions.OpenFileAsWritable);
				}
				// Do this last:
				m_WriteUsageCount++;
			}
		}

		/// <summary>
		/// When the decremented count equals 0, it means that it is okay to close the CIndexDatabase and reopen it in read only mode.
		/// </summary>
		public void DecrementWriteUsageCount()
		{
			lock (m_LockObject)
			{
				// Dropping from 1 to 0 reopens read-only, even for an instance constructed
				// writable with a starting count of 1. A count of 0 stays 0.
				if (m_WriteUsageCount == 1)
				{
					Reopen(m_LockFileOptions, FileOptions.OpenFileAsReadOnly);
					// Do this last so that if the re-open throws an exception we remember that we need to close it (once we can) later.
					m_WriteUsageCount = 0;
				}
				else if (m_WriteUsageCount > 0)
				{
					m_WriteUsageCount--;
				}
			}
		}

		/// <summary>
		/// Helper class that makes IncrementWriteUsageCount() and DecrementWriteUsageCount() look like an object instance was created
		/// when they were actually done with IO and the database needs to be closed up.
		/// </summary>
		class ScopeWriteUsage : IDisposable
		{
			/// <summary>
			/// Instance variable database that the Scope object is created with.
			/// </summary>
			CIndexDatabase m_Database;

			/// <summary>
			/// Constructor method for the ScopeWriteUsage object.
			/// </summary>
			/// <param name="database"></param>
			public ScopeWriteUsage(CIndexDatabase database)
			{
				// The increment may reopen the file. Dispose does the matching decrement, so a
				// using block pairs the two even when its body throws.
				m_Database = database;
				m_Database.IncrementWriteUsageCount();
			}

			/// <summary>
			/// IDisposable implementation decrements the write usage count.
			/// </summary>
			public void Dispose()
			{ 
				m_Database.DecrementWriteUsageCount();
			}
		}

		/// <summary>
		/// Enumeration type that defines the values of E_FileOptions.
		/// </summary>
		public enum FileOptions
		{
			/// <summary>
			/// A bool argument that can be used to set the FILE open option to read only mode.
			/// </summary>
			OpenFileAsReadOnly,

			/// <summary>
			/// A bool argument that can be used to set the FILE open option to read/write mode.
			/// </summary>
			OpenFileAsWritable
		}

		/// <summary>
		/// Enumeration type that defines the values of E_FileLocking.
		/// </summary>
		public enum LockFileOptions
		{
			/// <summary>
			/// A bool argument that can be used to lock or unlock the FILE.
			/// </summary>
			DontLockFile,

			/// <summary>
			/// A bool argument that can be used to lock or unlock the FILE.
			/// </summary>
			LockFile
		}
	}
	#endregion
}
