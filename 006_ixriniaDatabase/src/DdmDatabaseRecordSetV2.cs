/*
 * Presents one AS/400 physical or keyed file, opened through a DDM connection, as a DbRecordSet
 * with a cursor, a current record and an edit buffer. All cursor, edit and field state lives in
 * the shared AS400FileInfo object: bof, eof, editMode, updateAllowed and the current Record pRec.
 * Every move, seek and edit reads and rewrites that state. The SetField* methods switch editMode
 * to EDIT_INPROGRESS, AddNew switches it to EDIT_ADD, and Update then dispatches to UpdateRecord
 * or AddRecord by that mode. Library exceptions are turned into DbErrorCode values by matching the
 * start of their message text. An end-of-file result is absorbed as a cursor state rather than
 * rethrown.
 */
using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Ddm;
using as400recio;


namespace ixrinia.Database
{
	public class DdmDatabaseRecordSetV2 : DbRecordSet
	{
		#region Private Fields

		/// <summary>
		/// Built on first use by the Properties getter and then reused for the life of the record
		/// set.
		/// </summary>
		private IReadOnlyDictionary<DbRecordSetProperty, Value> m_PropertiesDictionary;

		/// <summary>
		/// Set to null by Disconnect. Most public members test it first and throw _ERROR once it is
		/// null.
		/// </summary>
		internal DdmDatabaseConnectionV2 m_Connection;

		/// <summary>
		/// Collects every field object handed out by CreateField. Each call appends a new entry, so
		/// asking twice for the same index adds two.
		/// </summary>
		internal List<DdmDatabaseFieldV2> m_Fields;

		/// <summary>
		/// Holds the live cursor and edit state for the open file. Every navigation and edit method
		/// in this class reads and rewrites it.
		/// </summary>
		private AS400FileInfo m_AS400FileInfo;

		/// <summary>
		/// Maps library message prefixes to error codes for GetLastError, checked in order. The
		/// last entry has a null MessageCode and acts as a terminator that stops the search.
		/// </summary>
		private static DDMError[] Errors = new DDMError[]
		{
			new DDMError
			{
				ErrorCode = DbErrorCode.ILLEGALPATHNAME,
				MessageCode = "IllegalPathNameException"
			},
			new DDMError
			{
				ErrorCode = DbErrorCode._EOF,
				MessageCode = "CPF5001"
			},
			new DDMError
			{
				ErrorCode = DbErrorCode._EOF,
				MessageCode = "CPF5006"
			},
			new DDMError
			{
				ErrorCode = DbErrorCode._EOF,
				MessageCode = "CPF5025"
			},
			new DDMError
			{
				ErrorCode = DbErrorCode.OK,
				MessageCode = null
			}
		};
		#endregion

		/// <summary>
		/// Only the write-capable access modes of the connection allow editing. The read modes, and
		/// any mode not listed, report false.
		/// </summary>
		private bool SupportsEditing() {
			switch (m_Connection.m_Mode) {
				case AS400AccessMode.DDM_READ:
				case AS400AccessMode.DDM_SHARE_READ:
				case AS400AccessMode.DDM_EXCL_READ:
					return false;
				case AS400AccessMode.FILE_READ_WRITE:
				case AS400AccessMode.DDM_READ_WRITE:
				case AS400AccessMode.DDM_SHARE_READ_WRITE:
				case AS400AccessMode.DDM_EXCL_READ_WRITE:
				case AS400AccessMode.FILE_WRITE:
				case AS400AccessMode.DDM_WRITE:
				case AS400AccessMode.DDM_SHARE_WRITE:
				case AS400AccessMode.DDM_EXCL_WRITE:
					return true;
				default:
					return false;
			}
		}
		#region Public Properties

		/// <summary>
		/// Fixed entries wrap a constant Value. The others wrap a lambda, so that value is read
		/// from m_AS400FileInfo or the file when the resolver runs, not when the dictionary is
		/// built. Seek and immobile rows follow the key count: a file with 2 key fields reports
		/// SUPPORTSSEEK true and IMMOBILEROWS false.
		/// </summary>
		private IReadOnlyDictionary<DbRecordSetProperty, Value> CreatePropertyDictionary() {
			return new DbPropertyDictionary<DbRecordSetProperty> {
				{ DbRecordSetProperty.ISBOF, new DbValueResolver(() => new Value(m_AS400FileInfo.bof)) },
				{ DbRecordSetProperty.ISEOF, new DbValueResolver(() => new Value(m_AS400FileInfo.eof)) },
				{ DbRecordSetProperty.EDITMODE, new DbValueResolver(() => new Value((uint) m_AS400FileInfo.editMode)) },
				{ DbRecordSetProperty.NOOFFIELDS, new DbValueResolver(() => new Value(m_AS400FileInfo.numberOfFields)) },
				{ DbRecordSetProperty.NOOFKEYFIELDS, new DbValueResolver(() => new Value(m_AS400FileInfo.numberOfKeyFields)) },
				{ DbRecordSetProperty.NOOFRECORDS, new DbValueResolver(() => new Value(m_AS400FileInfo.pFile.getNumberOfRecords())) },
				{ DbRecordSetProperty.INDEX, new DbValueResolver(new Value(false)) },
				{ DbRecordSetProperty.IMMOBILEROWS, new DbValueResolver(() => new Value(m_AS400FileInfo.numberOfKeyFields <= 0)) },
				{ DbRecordSetProperty.SUPPORTSSEEK, new DbValueResolver(() => new Value(m_AS400FileInfo.numberOfKeyFields > 0)) },
				{ DbRecordSetProperty.SUPPORTSMOVEPREV, new DbValueResolver(new Value(true)) },
				{ DbRecordSetProperty.CURSORLOCATION, new DbValueResolver(new Value(false)) },
				{ DbRecordSetProperty.CURSORTYPE, new DbValueResolver(new Value(false)) },
				{ DbRecordSetProperty.COMMANDTYPE, new DbValueResolver(new Value(false)) },
				{ DbRecordSetProperty.FILTER, new DbValueResolver(new Value(false)) },
				{ DbRecordSetProperty.LOCKTYPE, new DbValueResolver(new Value(false)) },
				{ DbRecordSetProperty.SUPPORTSADDNEW, new DbValueResolver(() => new Value(SupportsEditing())) },
				{ DbRecordSetProperty.SUPPORTSUPDATE, new DbValueResolver(() => new Value(SupportsEditing())) },
				{ DbRecordSetProperty.SUPPORTSDELETE, new DbValueResolver(() => new Value(SupportsEditing())) }
			};

		}
		/// <summary>
		/// Lazy initialisation: the first read builds the dictionary, and later reads return the
		/// same instance.
		/// </summary>
		public override IReadOnlyDictionary<DbRecordSetProperty, Value> Properties => m_PropertiesDictionary ?? (m_PropertiesDictionary = CreatePropertyDictionary());

		#endregion

		/// <summary>
		/// iIndex must lie in 0..FieldCount-1, or _ERROR is thrown. The new field object is also
		/// kept in m_Fields.
		/// </summary>
		public override IDbField CreateField(int iIndex)
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}
			if (iIndex < 0 || iIndex >= FieldCount)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			DdmDatabaseFieldV2 field = new DdmDatabaseFieldV2(this, iIndex);
			m_Fields.Add(field);

			return field;
		}

		/// <summary>
		/// Uses a case-sensitive ordinal comparison against the stored field names and returns -1
		/// when nothing matches. For example, "CUSTNO" does not match a field stored as "custno".
		/// </summary>
		public virtual int GetFieldIndex(string name)
		{
			if(m_Connection == null) {
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			for (int i = 0; i < m_AS400FileInfo.numberOfFields; ++i)
			{
				if (string.CompareOrdinal(m_AS400FileInfo.pFieldInfo[i].pszName, name) == 0)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns 0 with no current record, that is at bof, at eof or after a delete. A
		/// fixed-length field, or a variable-length one whose iVarLen is 0, reports its defined
		/// length iLen. Otherwise the string currently in the record decides. A varying field of
		/// iLen 50 holding "ABC" gives 3, and iLen is the fallback when the field is null.
		/// </summary>
		private int GetActualFieldSize(int index)
		{
			int actualSize = 0;
			if (m_AS400FileInfo.bof || m_AS400FileInfo.eof || m_AS400FileInfo.editMode == DDMEditMode.EDIT_DELETE)
			{
				return 0;
			}
			if (m_AS400FileInfo.pFieldInfo[index].bVarLen)
			{
				actualSize = m_AS400FileInfo.pFieldInfo[index].iVarLen;
			}
			if (actualSize == 0)
			{
				return m_AS400FileInfo.pFieldInfo[index].iLen;
			}
			CString pField;
			// binAsChar is passed through to getField, the same way TryGetFieldString reads text
			// fields.
			pField = (CString)m_AS400FileInfo.pRec.getField(index, m_AS400FileInfo.binAsChar);
			if (pField == null)
			{
				return m_AS400FileInfo.pFieldInfo[index].iLen;
			}
			return pField.GetLength();
		}
		/// <summary>
		/// Builds a new dictionary on every call, and each lambda captures columnIndex. The index
		/// is not range-checked here, so the caller must pass a valid column or the failure
		/// surfaces when a value is read.
		/// </summary>
		public override IReadOnlyDictionary<DbFieldProperty, Value> GetColumnProperties(int columnIndex)
		{
			return new DbPropertyDictionary<DbFieldProperty> {
				{ DbFieldProperty.NAME, new DbValueResolver(() => new Value(GetColumnName(columnIndex)))},
				{ DbFieldProperty.TYPE, new DbValueResolver(() => Value.Converter.ToValue(GetColumnType(columnIndex))) },
				{ DbFieldProperty.KEYFIELD, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].bKeyField)) },
				{ DbFieldProperty.DEFINEDSIZE, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].iLen)) },
				{ DbFieldProperty.ACTUALSIZE, new DbValueResolver(() => new Value(GetActualFieldSize(columnIndex))) },
				{ DbFieldProperty.ALIAS, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszAlias)) },
				{ DbFieldProperty.COLUMNHEADING, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszColumnHeading))},
				{ DbFieldProperty.REFERENCEDFIELD, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszReferencedField))},
				{ DbFieldProperty.DDSNAME, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszDDSName))},
				{ DbFieldProperty.TEXT, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszTitle))},
				{ DbFieldProperty.HASPRECISION, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].bPrecision))},
				{ DbFieldProperty.PRECISION, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].iPrecision))},
				{ DbFieldProperty.HASSCALE, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].bScale))},
				{ DbFieldProperty.SCALE, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].iScale))},
				{ DbFieldProperty.HASFORMAT, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].bFormat))},
				{ DbFieldProperty.FORMAT, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszFormatString))},
				{ DbFieldProperty.HASCCSID, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].bCCSID))},
				{ DbFieldProperty.CCSID, new DbValueResolver(() => new Value(m_AS400FileInfo.pFieldInfo[columnIndex].pszCCSID))} };
		}

		/// <summary>
		/// Maps the field type letter to a DBTYPEENUM value. Character-like types choose between
		/// two raw numbers by IsVar. For example, 'A' with bVarLen set and iVarLen 10 gives 200,
		/// while a fixed 'A' gives 129. Unknown letters give DBTYPE_UNKNOWN.
		/// </summary>
		private object GetColumnType(int columnIndex)
		{
			char type = m_AS400FileInfo.pFieldInfo[columnIndex].cType;
			bool IsVar = false;
			// IsVar needs both the variable-length flag and a positive iVarLen. A varying field
			// with iVarLen 0 is typed like a fixed one.
			if (m_AS400FileInfo.pFieldInfo[columnIndex].bVarLen)
			{
				IsVar = m_AS400FileInfo.pFieldInfo[columnIndex].iVarLen > 0;
			}
			switch (type)
			{
				case 'A':
					return (DBTYPEENUM)(IsVar ? 200 : 129);
				case 'b':
					return DBTYPEENUM.DBTYPE_I2;
				case 'B':
					return DBTYPEENUM.DBTYPE_I4;
				case 'E':
					return (DBTYPEENUM)(IsVar ? 200 : 129);
				case 'f':
					return DBTYPEENUM.DBTYPE_R4;
				case 'F':
					return DBTYPEENUM.DBTYPE_R8;
				case 'G':
					return (DBTYPEENUM)(IsVar ? 200 : 129);
				case 'H':
					return (DBTYPEENUM)(IsVar ? 204 : 128);
				case 'J':
					return (DBTYPEENUM)(IsVar ? 200 : 129);
				case 'L':
					return DBTYPEENUM.DBTYPE_DBDATE;
				case 'O':
					return (DBTYPEENUM)(IsVar ? 200 : 129);
				case 'P':
					return DBTYPEENUM.DBTYPE_DECIMAL;
				case 'S':
					return DBTYPEENUM.DBTYPE_NUMERIC;
				case 'T':
					return DBTYPEENUM.DBTYPE_DBTIME;
				case 'Z':
					return DBTYPEENUM.DBTYPE_DBTIMESTAMP;
				default:
					return DBTYPEENUM.DBTYPE_UNKNOWN;
			}
		}

		internal string GetColumnName(int iIndex)
		{
			return m_AS400FileInfo.pFieldInfo[iIndex].pszName;
		}


		/// <summary>
		/// Checks the previous-move capability before dispatching, so a record set whose
		/// SUPPORTSMOVEPREV property is false rejects PREVIOUS with NOTSUPPORTED. Any option
		/// outside the four listed throws _ERROR.
		/// </summary>
		public override void Move(DBMoveOption moveOption)
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			if ((moveOption == DBMoveOption.PREVIOUS) && (!(bool)Properties[DbRecordSetProperty.SUPPORTSMOVEPREV]))
			{
				throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
			}

			switch (moveOption)
			{
				case DBMoveOption.FIRST:
					{
						MoveFirst();
						break;
					}

				case DBMoveOption.LAST:
					{
						MoveLast();
						break;
					}

				case DBMoveOption.NEXT:
					{
						MoveNext();
						break;
					}

				case DBMoveOption.PREVIOUS:
					{
						MovePrevious();
						break;
					}

				default:
					{
						throw new DatabaseException(DbErrorCode._ERROR);
					}
			}
		}

		/// <summary>
		/// bof and eof both true is the marker for an empty file, so NORECORDS is thrown. A pending
		/// add or edit blocks the move, so unsaved changes are never silently replaced by the read.
		/// </summary>
		void MoveFirst()
		{
			if ((m_AS400FileInfo.bof) && (m_AS400FileInfo.eof))
			{
				throw new DatabaseException(DbErrorCode.NORECORDS);
			}

			if ((m_AS400FileInfo.editMode == DDMEditMode.EDIT_ADD) || (m_AS400FileInfo.editMode == DDMEditMode.EDIT_INPROGRESS))
			{
				throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
			}

			// pRec is cleared first, so if the read fails it is left null rather than pointing at
			// the old record.
			m_AS400FileInfo.pRec = null;

			try
			{
				// Get the first record
				m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.readFirst();

				if (m_AS400FileInfo.pRec == null)
				{
					throw new DatabaseException(DbErrorCode._ERROR);
				}
			}
			catch (Exception ex)
			{
				// An end-of-file failure marks the file empty (bof and eof both true) and returns
				// quietly. Every other error is rethrown.
				if (GetLastError(ex) == DbErrorCode._EOF)
				{
					m_AS400FileInfo.bof = true;
					m_AS400FileInfo.eof = true;
					m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
				}
				else
				{
					throw;
				}
				return;
			}

			// After a successful read the cursor is on a real record, so both flags are cleared.
			// updateAllowed is set true so UpdateRecord can write without re-reading.
			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = true;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}

		/// <summary>
		/// Mirrors MoveFirst but reads the last record. An end-of-file error likewise marks the
		/// file empty.
		/// </summary>
		void MoveLast()
		{
			if ((m_AS400FileInfo.bof) && (m_AS400FileInfo.eof))
			{
				throw new DatabaseException(DbErrorCode.NORECORDS);
			}

			if ((m_AS400FileInfo.editMode == DDMEditMode.EDIT_ADD) || (m_AS400FileInfo.editMode == DDMEditMode.EDIT_INPROGRESS))
			{
				throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
			}

			m_AS400FileInfo.pRec = null;
			try
			{
				// Get the last record
				m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.readLast();

				if (m_AS400FileInfo.pRec == null)
				{
					throw new DatabaseException(DbErrorCode._ERROR);
				}
			}
			catch (Exception ex)
			{
				if (GetLastError(ex) == DbErrorCode._EOF)
				{
					m_AS400FileInfo.bof = true;
					m_AS400FileInfo.eof = true;
					m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
				}
				else
				{
					throw;
				}
				return;
			}

			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = true;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}

		/// <summary>
		/// Already at eof throws _EOF. Running off the end sets only eof and leaves pRec null. bof
		/// keeps its earlier value, so a later MovePrevious can still step back.
		/// </summary>
		void MoveNext()
		{
			if (m_AS400FileInfo.eof)
			{
				throw new DatabaseException(DbErrorCode._EOF);
			}

			if ((m_AS400FileInfo.editMode == DDMEditMode.EDIT_ADD) || (m_AS400FileInfo.editMode == DDMEditMode.EDIT_INPROGRESS))
			{
				throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
			}

			m_AS400FileInfo.pRec = null;
			try
			{
				m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.readNext();

				if (m_AS400FileInfo.pRec == null)
				{
					throw new DatabaseException(DbErrorCode._ERROR);
				}
			}
			catch (Exception ex)
			{
				if (GetLastError(ex) == DbErrorCode._EOF)
				{
					m_AS400FileInfo.eof = true;
					m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
				}
				else
				{
					throw;
				}
				return;
			}

			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = true;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}

		/// <summary>
		/// Mirror of MoveNext. Running off the front sets only bof, so bof and eof are both true
		/// only after MoveFirst or MoveLast finds no record.
		/// </summary>
		void MovePrevious()
		{
			if (m_AS400FileInfo.bof)
			{
				throw new DatabaseException(DbErrorCode._BOF);
			}

			if ((m_AS400FileInfo.editMode == DDMEditMode.EDIT_ADD) || (m_AS400FileInfo.editMode == DDMEditMode.EDIT_INPROGRESS))
			{
				throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
			}

			m_AS400FileInfo.pRec = null;
			try
			{
				m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.readPrevious();

				if (m_AS400FileInfo.pRec == null)
				{
					throw new DatabaseException(DbErrorCode._ERROR);
				}
			}
			catch (Exception ex)
			{
				if (GetLastError(ex) == DbErrorCode._EOF)
				{
					m_AS400FileInfo.bof = true;
					m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
				}
				else
				{
					throw;
				}
				return;
			}

			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = true;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}

		/// <summary>
		/// Places the cursor after the last record with no current record. updateAllowed is false,
		/// so a later UpdateRecord re-reads first. Any library error is written to the console and
		/// not rethrown, so callers carry on even if the positioning failed.
		/// </summary>
		void MoveToEOF()
		{
			try
			{
				m_AS400FileInfo.pRec = null;
				m_AS400FileInfo.pFile.positionCursorAfterLast();

				m_AS400FileInfo.eof = true;
				m_AS400FileInfo.updateAllowed = false;
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.Message);
			}

		}

		/// <summary>
		/// Splits the key on ';' into one string per key field. For example, "10;ABC" gives two
		/// parts, which must match a file with exactly 2 key fields. The seek option is mapped to a
		/// SearchType.
		/// </summary>
		public override int Seek(string key, DBSeekOption seekOption)
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			if ((bool)Properties[DbRecordSetProperty.SUPPORTSSEEK] == false)
			{
				throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
			}

			var keys = key.Split(';');
			if (keys.Length == 0)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			try
			{
				switch (seekOption)
				{
					case DBSeekOption.FIRSTEQ:
						{
							Seek(keys, SearchType.EQ);
							break;
						}

					case DBSeekOption.LASTEQ:
						{
							Seek(keys, SearchType.LASTEQ);
							break;
						}

					case DBSeekOption.AFTEREQ:
						{
							Seek(keys, SearchType.GE);
							break;
						}

					case DBSeekOption.AFTER:
						{
							Seek(keys, SearchType.GT);
							break;
						}

					case DBSeekOption.BEFOREEQ:
						{
							Seek(keys, SearchType.LE);
							break;
						}

					case DBSeekOption.BEFORE:
						{
							Seek(keys, SearchType.LT);
							break;
						}

					default:
						{
							throw new DatabaseException(DbErrorCode._ERROR);
						}
				}
			}
			catch (Exception ex)
			{
				// Any failure leaves the cursor at EOF. End-of-file errors then return 0 like a
				// miss, and other errors are rethrown after the cursor has moved.
				MoveToEOF();
				if (GetLastError(ex) == DbErrorCode._EOF)
				{
					m_AS400FileInfo.eof = true;
					m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
					return 0;
				}
				else
				{
					throw;
				}
			}

			// The return value is 0 on every path that returns. Success or a miss is seen through
			// the ISEOF property instead.
			return 0;
		}
		/// <summary>
		/// Requires a keyed, non-empty file with no pending edit, and a key count exactly equal to
		/// numberOfKeyFields. Otherwise FILENOTKEYED, TOOFEWKEYFIELDS or TOOMANYKEYFIELDS is
		/// thrown.
		/// </summary>
		void Seek(string[] keys, SearchType searchType)
		{
			if ((m_AS400FileInfo.bof) && (m_AS400FileInfo.eof))
			{
				throw new DatabaseException(DbErrorCode.NORECORDS);
			}
			// A seek ends on a record or at EOF, never at BOF, so a bof left by an earlier move
			// before the first record is cleared.
			m_AS400FileInfo.bof = false;

			if ((m_AS400FileInfo.editMode == DDMEditMode.EDIT_ADD) || (m_AS400FileInfo.editMode == DDMEditMode.EDIT_INPROGRESS))
			{
				throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
			}

			// CreateKey saves and restores pRec. Clearing it here means the restored current
			// record is null until the read sets it.
			m_AS400FileInfo.pRec = null;

			if (m_AS400FileInfo.numberOfKeyFields == 0)
			{
				throw new DatabaseException(DbErrorCode.FILENOTKEYED);
			}

			if (keys.Length < m_AS400FileInfo.numberOfKeyFields)
			{
				throw new DatabaseException(DbErrorCode.TOOFEWKEYFIELDS);
			}
			else if (keys.Length > m_AS400FileInfo.numberOfKeyFields)
			{
				throw new DatabaseException(DbErrorCode.TOOMANYKEYFIELDS);
			}

			KeyedFile pFile;
			pFile = (KeyedFile)m_AS400FileInfo.pFile;
			if (pFile == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			try
			{
				// Builds a scratch record holding the typed key values and takes its key fields as
				// the search key.
				var key = CreateKey(keys, keys.Length);

				switch (searchType)
				{
					case SearchType.EQ:
					case SearchType.GT:
					case SearchType.GE:
					case SearchType.LT:
					case SearchType.LE:
						{
							// The SearchType value itself is passed to the library as the read
							// mode, so these five options share one call.
							m_AS400FileInfo.pRec = pFile.read(key.pKey, (int)searchType);
							break;
						}

					// The last record with the key is found by reading the first record greater
					// than it and stepping back one. For keys 1,2,2,3, LASTEQ 2 reads 3, then
					// MovePrevious lands on the second 2. For LASTEQ 4 nothing is greater, so
					// MoveLast lands on 3 and compareKeys fails.
					case SearchType.LASTEQ:
						{
							try
							{
								// Let's try to find record greater than the one looked for
								m_AS400FileInfo.pRec = pFile.read(key.pKey, (int)SearchType.GT);
							}
							catch (Exception ex)
							{
								// Only a message starting with CPF5006 counts as the normal "none
								// greater" result, leaving pRec null. Any other failure is
								// rethrown to the outer handler.
								if (string.Compare(ex.getMessage().c_str(), 0, "CPF5006", 0, 7, System.StringComparison.OrdinalIgnoreCase) != 0)
								{
									throw;
								}
							}

							if (m_AS400FileInfo.pRec != null)
							{
								// MovePrevious can run here because bof was cleared at the start
								// and CreateKey restored the non-edit mode.
								MovePrevious();
							}
							else
							{
								MoveLast();
							}

							// Check we have a key record and it is the last equal key record
							if ((m_AS400FileInfo.pRec == null) || (!pFile.compareKeys(key.pKey, m_AS400FileInfo.pRec.getKeyFields())))
							{
								m_AS400FileInfo.pRec = null;
							}
							break;
						}

					default:
						break;
				}
			}
			catch (Exception ex)
			{
				MoveToEOF();
				if (GetLastError(ex) == DbErrorCode._EOF)
				{
					m_AS400FileInfo.eof = true;
					m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
					return;
				}
				else
				{
					throw;
				}
			}

			// A search that finds nothing ends at EOF, with no exception. The LASTEQ step back may
			// have run off the front and set bof, which would mark the file empty, so it is cleared.
			if (m_AS400FileInfo.pRec == null)
			{
				m_AS400FileInfo.bof = false;
				MoveToEOF();
				return;
			}

			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = true;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
			return;
		}

		/// <summary>
		/// Fills a new blank record with the key strings parsed to each key field's type, walking
		/// fields in order and skipping non-key ones. The SetField* helpers change editMode and
		/// write to pRec, so both are saved first and restored once the key is taken.
		/// </summary>
		private Key CreateKey(string[] keys, int NoOfKeyFields)
		{
			Record pSaveRecord = m_AS400FileInfo.pRec;
			DDMEditMode saveMode = m_AS400FileInfo.editMode;

			int iField = -1;
			Key key = default(Key);
			key.pRec = m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.pRecordFormat_.getNewRecord();
			for (int i = 0; i < NoOfKeyFields; i++)
			{
				// Search for Next Key Field
				do
				{
					iField++;
					// Check Index
					if (iField >= m_AS400FileInfo.numberOfFields)
					{
						m_AS400FileInfo.editMode = saveMode;
						m_AS400FileInfo.pRec = pSaveRecord;
						throw new DatabaseException(DbErrorCode._ERROR);
					}
				} while (!m_AS400FileInfo.pFieldInfo[iField].bKeyField);
				switch (m_AS400FileInfo.pFieldInfo[iField].cType)
				{
					case 'b':                           /* SHORT				*/
						{
							// A value that does not parse as the field's numeric type throws
							// _ERROR. For example, "12x" for a 'b' field.
							if (!short.TryParse(keys[i], out var sValue))
							{
								throw new DatabaseException(DbErrorCode._ERROR);
							}

							this.SetFieldShort(iField, sValue);
							break;
						}

					case 'B':                           /* INT					*/
						{
							if (!int.TryParse(keys[i], out var sValue))
							{
								throw new DatabaseException(DbErrorCode._ERROR);
							}

							this.SetFieldInt(iField, sValue);
							break;

						}

					case 'f':                           /* FLOAT				*/
						{
							if (!float.TryParse(keys[i], out var sValue))
							{
								throw new DatabaseException(DbErrorCode._ERROR);
							}

							this.SetFieldFloat(iField, sValue);
							break;
						}

					case 'F':                           /* DOUBLE					*/
						{
							if (!double.TryParse(keys[i], out var sValue))
							{
								throw new DatabaseException(DbErrorCode._ERROR);
							}

							this.SetFieldDouble(iField, sValue);
							break;
						}

					case 'P':
					case 'S':                           /* PACKED					*/
						{
							// Packed and zoned keys are parsed as double and stored with the
							// field's own scale. For example, "12.50" with iScale 2 is stored as
							// 12.50.
							if (!double.TryParse(keys[i], out var sValue))
							{
								throw new DatabaseException(DbErrorCode._ERROR);
							}

							this.SetFieldDecimal(iField, sValue, m_AS400FileInfo.pFieldInfo[iField].iScale);
							break;
						}

					case 'A':                           /* ASCIIZ						*/
					case 'E':                           /* 'ENC'						*/
					case 'G':                           /* DBCS- Graphic				*/
					case 'J':                           /* Normal J						*/
					case 'L':                           /* DATE							*/
					case 'O':                           /* DBCSEITHER					*/
					case 'T':                           /* TIME							*/
					case 'Z':                           /* TIMESTAMP					*/
						{
							int iKeyLen = keys[i].Length;
							// Text-like keys are padded with spaces to the field length, and never
							// cut. "AB" for a field of iLen 5 becomes "AB   ", while a 7-character
							// key keeps all 7.
							int iFieldLen = (iKeyLen < m_AS400FileInfo.pFieldInfo[iField].iLen) ? m_AS400FileInfo.pFieldInfo[iField].iLen : iKeyLen;
							string pKeyString = keys[i].PadRight(iFieldLen, ' ');
							this.SetFieldString(iField, pKeyString);
							break;
						}

					default:
						{
							// Error - no valid type
							throw new DatabaseException(DbErrorCode._ERROR);
						}
				}
			}

			// The key fields are taken from the scratch record only after every key value has been
			// set.
			key.pKey = key.pRec.getKeyFields();
			m_AS400FileInfo.editMode = saveMode;
			m_AS400FileInfo.pRec = pSaveRecord;
			return key;
		}

		/// <summary>
		/// Reads the key fields of the current record back into strings and rebuilds a key from
		/// them through CreateKey(string[], int). AddRecord uses it to find the record it has just
		/// written. It returns null when GetNextKeyField runs past the last field before all
		/// counted keys are read.
		/// </summary>
		Key? CreateKey()
		{
			int iField = -1;
			// Counts the fields whose bKeyField flag is set. This count sizes the string array.
			int GetNumKeyFields()
			{
				int noOfKeyFields = 0;
				for (int i = 0; i < m_AS400FileInfo.numberOfFields; i++)
				{
					if (m_AS400FileInfo.pFieldInfo[i].bKeyField)
					{
						noOfKeyFields++;
					}
				}
				return noOfKeyFields;
			}

			int noOfKyes = GetNumKeyFields();
			string[] keys = new string[noOfKyes];

			for (int i = 0; i < noOfKyes; i++)
			{
				if (GetNextKeyField(ref iField))
				{
					return null;
				}

				switch (m_AS400FileInfo.pFieldInfo[iField].cType)
				{
					case 'b':                           /* SHORT				*/
						{
							if (TryGetFieldShort(iField, out var sValue, out var exception))
							{
								// A null field value becomes a null string, and that null is then
								// passed on to CreateKey(string[], int).
								keys[i] = (sValue?.ToString());
							}
							else
							{
								throw exception;
							}
							break;
						}
					case 'B':                           /* INT					*/
						{
							if (TryGetFieldInt(iField, out var iValue, out var exception))
							{
								keys[i] = (iValue?.ToString());
							}
							else
							{
								throw exception;
							}
							break;
						}
					case 'f':                           /* FLOAT				*/
						{
							if (TryGetFieldFloat(iField, out var fValue, out var exception))
							{
								keys[i] = (fValue?.ToString());
							}
							else
							{
								throw exception;
							}
							break;
						}
					case 'F':                           /* DOUBLE					*/
						{
							if (TryGetFieldDouble(iField, out var dValue, out var exception))
							{
								keys[i] = (dValue?.ToString());
							}
							else
							{
								throw exception;
							}
							break;
						}
					case 'P':
					case 'S':                           /* PACKED					*/
						{
							if (TryGetFieldDecimal(iField, out var pdValue, out var exception))
							{
								keys[i] = (pdValue?.ToString());
							}
							else
							{
								throw exception;
							}
							break;
						}
					case 'A':                           /* ASCIIZ						*/
					case 'E':                           /* 'ENC'						*/
					case 'G':                           /* DBCS- Graphic				*/
					case 'J':                           /* Normal J						*/
					case 'L':                           /* DATE							*/
					case 'O':                           /* DBCSEITHER					*/
					case 'T':                           /* TIME							*/
					case 'Z':                           /* TIMESTAMP					*/
						{
							if (TryGetFieldString(iField, out var strValue, out var exception))
							{
								keys[i] = strValue;
							}
							else
							{
								throw exception;
							}
							break;
						}
					default:
						{
							// Error - no valid type
							throw new DatabaseException(DbErrorCode._ERROR);
						}
				}
			}

			return CreateKey(keys, noOfKyes);
		}
		/// <summary>
		/// Returns false with an exception for a wrong type letter or no current record. A null
		/// field that allows nulls returns true with value left null. The other TryGetField*
		/// methods follow the same pattern for their types.
		/// </summary>
		internal bool TryGetFieldShort(int index, out short? value, out DatabaseException exception)
		{
			value = null;
			exception = null;

			if (m_AS400FileInfo.pFieldInfo[index].cType == 'b')
			{
				if (m_AS400FileInfo.pRec == null)
				{
					exception = new DatabaseException(DbErrorCode._ERROR);
					return false;
				}

				Short s;
				s = (Short)GetFieldValue(index);
				if (default(CObject) == s)
				{
					return true;
				}
				value = s.shortValue();
			}
			else
			{
				exception = new DatabaseException(DbErrorCode._ERROR);
				return false;
			}
			return true;
		}
		internal bool TryGetFieldInt(int index, out int? value, out DatabaseException exception)
		{
			value = null;
			exception = null;

			if (m_AS400FileInfo.pFieldInfo[index].cType == 'B')
			{
				if (m_AS400FileInfo.pRec == null)
				{
					exception = new DatabaseException(DbErrorCode._ERROR);
					return false;
				}
				Integer i;
				i = (Integer)GetFieldValue(index);

				if (default(CObject) == i)
				{
					return true;
				}
				value = i.intValue();
			}
			else
			{
				exception = new DatabaseException(DbErrorCode._ERROR);
				return false;
			}
			return true;
		}
		internal bool TryGetFieldFloat(int index, out float? value, out DatabaseException exception)
		{
			value = null;
			exception = null;

			if (m_AS400FileInfo.pFieldInfo[index].cType == 'f')
			{
				if (m_AS400FileInfo.pRec == null)
				{
					exception = new DatabaseException(DbErrorCode._ERROR);
					return false;
				}

				Float f;
				f = (Float)GetFieldValue(index);
				if (default(CObject) == f)
				{
					return true;
				}
				value = f.floatValue();
			}
			else
			{
				exception = new DatabaseException(DbErrorCode._ERROR);
				return false;
			}
			return true;
		}
		internal bool TryGetFieldDouble(int index, out double? value, out DatabaseException exception)
		{
			value = null;
			exception = null;

			if (m_AS400FileInfo.pFieldInfo[index].cType == 'F')
			{
				if (m_AS400FileInfo.pRec == null)
				{
					exception = new DatabaseException(DbErrorCode._ERROR);
					return false;
				}
				Double d;
				d = (Double)GetFieldValue(index);

				if (default(CObject) == d)
				{
					return true;
				}
				value = d.doubleValue();
			}
			else
			{
				exception = new DatabaseException(DbErrorCode._ERROR);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Accepts both packed 'P' and zoned 'S' fields. The library Decimal is converted
		/// explicitly to the .NET decimal.
		/// </summary>
		internal bool TryGetFieldDecimal(int index, out decimal? value, out DatabaseException exception)
		{
			value = null;
			exception = null;

			Decimal d;
			switch (m_AS400FileInfo.pFieldInfo[index].cType)
			{
				case 'P':
				case 'S':
					{
						if (m_AS400FileInfo.pRec == null)
						{
							exception = new DatabaseException(DbErrorCode._ERROR);
							return false;
						}

						d = (Decimal)GetFieldValue(index);
						if (default(CObject) == d)
						{
							return true;
						}
						value = (decimal)d;
						break;
					}

				default:
					{
						exception = new DatabaseException(DbErrorCode._ERROR);
						return false;
					}
			}
			return true;
		}
		/// <summary>
		/// A non-null field is returned as is. A null field is returned as null only if its
		/// description allows nulls, and otherwise _ERROR is thrown.
		/// </summary>
		private CObject GetFieldValue(int index)
		{
			CObject p;
			p = m_AS400FileInfo.pRec.getField(index);
			if (p != null)
			{
				return p;
			}

			if (m_AS400FileInfo.pRec.getRecordFormat().getFieldDescription(index).getALWNULL())
			{
				return null;
			}
			else
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}
		}
		/// <summary>
		/// A null field reads as an empty string, not as null. value starts as string.Empty for the
		/// same reason.
		/// </summary>
		internal bool TryGetFieldString(int index, out string value, out DatabaseException exception)
		{
			value = string.Empty;
			exception = null;

			switch (m_AS400FileInfo.pFieldInfo[index].cType)
			{
				case 'A':                           /* ASCIIZ						*/
				case 'E':                           /* 'ENC'						*/
				case 'G':                           /* DBCS- Graphic				*/
				case 'J':                           /* Normal J						*/
				case 'L':                           /* DATE							*/
				case 'O':                           /* DBCSEITHER					*/
				case 'T':                           /* TIME							*/
				case 'Z':                           /* TIMESTAMP					*/
					{
						if (m_AS400FileInfo.pRec == null)
						{
							exception = new DatabaseException(DbErrorCode._ERROR);
							return false;
						}
						CString pField = (CString)m_AS400FileInfo.pRec.getField(index, m_AS400FileInfo.binAsChar);
						if (pField == null)
						{
							value = string.Empty;
							return true;
						}
						string pszField = pField.c_str();
						int ilen = pszField.Length;

						// If this is a varying length field, then remove trailing spaces, otherwise this will cause problems when we try to use this field to update data
						if (m_AS400FileInfo.pFieldInfo[index].iVarLen > 0)
						{
							for (; ilen > 0 && pszField[ilen - 1] == ' '; ilen--)
							{
							}
						}
						value = pszField.Substring(0, ilen);
						break;
					}

				default:
					{
						exception = new DatabaseException(DbErrorCode._ERROR);
						return false;
					}
			}
			return true;
		}

		/// <summary>
		/// Stores the value only when the field's type letter matches. A mismatch throws before
		/// editMode is touched. Any change outside an add marks the record EDIT_INPROGRESS, which
		/// is how Update later knows to call UpdateRecord. The other SetField* methods share this
		/// pattern.
		/// </summary>
		internal void SetFieldShort(int index, short s)
		{
			if (m_AS400FileInfo.pFieldInfo[index].cType == 'b')
			{
				m_AS400FileInfo.pRec.setField(index, new Short(s));
			}
			else
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}
			if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_INPROGRESS;
			}
		}
		internal void SetFieldInt(int index, int i)
		{
			if (m_AS400FileInfo.pFieldInfo[index].cType == 'B')
			{
				m_AS400FileInfo.pRec.setField(index, new Integer(i));
			}
			else
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}
			if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_INPROGRESS;
			}
		}
		internal void SetFieldFloat(int index, float f)
		{
			if (m_AS400FileInfo.pFieldInfo[index].cType == 'f')
			{
				m_AS400FileInfo.pRec.setField(index, new Float(f));
			}
			else
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}
			if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_INPROGRESS;
			}
		}
		internal void SetFieldDouble(int index, double d)
		{
			if (m_AS400FileInfo.pFieldInfo[index].cType == 'F')
			{
				m_AS400FileInfo.pRec.setField(index, new Double(d));
			}
			else
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}
			if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_INPROGRESS;
			}
		}
		/// <summary>
		/// The value arrives as a double and is stored as a library Decimal with the scale the
		/// caller passes.
		/// </summary>
		internal void SetFieldDecimal(int index, double d, int iScale)
		{
			switch (m_AS400FileInfo.pFieldInfo[index].cType)
			{
				case 'P':
				case 'S':
					m_AS400FileInfo.pRec.setField(index, new Decimal(d, iScale));
					break;
				default:
					{
						throw new DatabaseException(DbErrorCode._ERROR);
					}
			}
			if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_INPROGRESS;
			}
		}
		/// <summary>
		/// Accepts only the text-like type letters, the same set that TryGetFieldString reads.
		/// </summary>
		internal void SetFieldString(int index, string p)
		{
			switch (m_AS400FileInfo.pFieldInfo[index].cType)
			{
				case 'A':                           /* ASCIIZ						*/
				case 'E':                           /* 'ENC'						*/
				case 'G':                           /* DBCS- Graphic				*/
				case 'J':                           /* Normal J						*/
				case 'L':                           /* DATE							*/
				case 'O':                           /* DBCSEITHER					*/
				case 'T':                           /* TIME							*/
				case 'Z':                           /* TIMESTAMP					*/
					m_AS400FileInfo.pRec.setField(index, new CString(p));
					break;
				default:
					throw new DatabaseException(DbErrorCode._ERROR);
			}
			if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				m_AS400FileInfo.editMode = DDMEditMode.EDIT_INPROGRESS;
			}
		}
		#region Find Seek

		/// <summary>
		/// Searching by criteria string is not available on this record set. Callers must use Seek
		/// on keyed files instead.
		/// </summary>
		public override int Find(string pszCriteria, DBFindOption findOption)
		{
			throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
		}

		#endregion

		#region Edit / Update

		/// <summary>
		/// Checks the connection and the add capability, then hands over to InitNewRecord, which
		/// saves any pending edit first.
		/// </summary>
		public override void AddNew()
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}


			if (!(bool)Properties[DbRecordSetProperty.SUPPORTSADDNEW])
			{
				throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
			}

			InitNewRecord();
		}

		/// <summary>
		/// Checks the connection and the delete capability, then hands over to DeleteRecord, which
		/// deletes the record at the cursor.
		/// </summary>
		public override void Delete()
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			if (!(bool)Properties[DbRecordSetProperty.SUPPORTSDELETE])
			{
				throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
			}

			DeleteRecord();
		}

		/// <summary>
		/// Commits according to editMode. EDIT_INPROGRESS rewrites the current record and EDIT_ADD
		/// writes a new one. Any other mode has no case, so the call does nothing.
		/// </summary>
		public override void Update()
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			if (!(bool)Properties[DbRecordSetProperty.SUPPORTSUPDATE])
			{
				throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
			}

			switch (m_AS400FileInfo.editMode)
			{
				case DDMEditMode.EDIT_INPROGRESS:
					{
						UpdateRecord();
						break;
					}

				case DDMEditMode.EDIT_ADD:
					{
						AddRecord();
						break;
					}
			}
		}

		/// <summary>
		/// Discards a pending edit or add by putting pRec back to the first buffered record, or to
		/// null. No server call is made. EDIT_NONE returns at once, and any other mode throws
		/// _ERROR.
		/// </summary>
		public override void CancelUpdate()
		{
			if (m_Connection == null)
			{
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			if (m_AS400FileInfo.OpenType == DDMOpenType.DDM_READ_ONLY)
			{
				throw new DatabaseException(DbErrorCode.ACCESSDENIED);
			}

			switch (m_AS400FileInfo.editMode)
			{
				case DDMEditMode.EDIT_NONE:
					{
						return;
					}

				case DDMEditMode.EDIT_INPROGRESS:
				case DDMEditMode.EDIT_ADD:
					{
						if (m_AS400FileInfo.pFile.records_.GetSize() == 0)
						{
							// There are no records just eof or bof
							m_AS400FileInfo.pRec = null;
						}
						else
						{
							// Reset to prefetched current record
							m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.records_[0];
						}
						break;
					}

				default:
					{
						throw new DatabaseException(DbErrorCode._ERROR);
					}
			}
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}

		/// <summary>
		/// Any pending add or edit is committed before the new buffer replaces pRec, so those
		/// changes are not lost. If no blank record can be made, pRec falls back to the first
		/// buffered record.
		/// </summary>
		private void InitNewRecord()
		{
			if (m_AS400FileInfo.OpenType == DDMOpenType.DDM_READ_ONLY)
			{
				throw new DatabaseException(DbErrorCode.ACCESSDENIED);
			}

			switch (m_AS400FileInfo.editMode)
			{
				case DDMEditMode.EDIT_ADD:
					{
						AddRecord();
						break;
					}

				case DDMEditMode.EDIT_INPROGRESS:
					{
						UpdateRecord();
						break;
					}
			}

			if ((m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.pRecordFormat_.getNewRecord()) == null)
			{
				m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.records_[0];
				throw new DatabaseException(DbErrorCode._ERROR);
			}

			// Initialize fields that have defaults
			for (int iField = 0; iField < m_AS400FileInfo.numberOfFields; iField++)
			{
				FieldDescription pField = m_AS400FileInfo.pFile.pRecordFormat_.getFieldDescription(iField);
				switch (m_AS400FileInfo.pFieldInfo[iField].cType)
				{
					case 'L':
					case 'T':
					case 'Z':
						CObject pDFT;
						if ((pDFT = pField.getDFT()) != null)
						{
							m_AS400FileInfo.pRec.setField(iField, pDFT);
						}
						else
						{
							try
							{
								SetFieldString(iField, m_AS400FileInfo.pFieldInfo[iField].pszInitValue);
							}
							catch (Exception)
							{
								m_AS400FileInfo.pRec = m_AS400FileInfo.pFile.records_[0];
								throw;
							}
						}
						break;
				}
			}
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_ADD;
		}

		/// <summary>
		/// Requires EDIT_ADD, as set by InitNewRecord. The key is captured before the write so the
		/// written record can be found again by key.
		/// </summary>
		private void AddRecord()
		{
			if (m_AS400FileInfo.OpenType == DDMOpenType.DDM_READ_ONLY)
			{
				throw new DatabaseException(DbErrorCode.ACCESSDENIED);
			}
			else if (m_AS400FileInfo.editMode != DDMEditMode.EDIT_ADD)
			{
				throw new DatabaseException(DbErrorCode.RECORDNOTINITIALIZED);
			}

			Key? key = CreateKey();
			KeyedFile pFile;
			m_AS400FileInfo.pFile.write(m_AS400FileInfo.pRec);
			// bof, eof and editMode are reset before MoveLast is reached. Otherwise MoveLast would
			// throw NORECORDS on a file that was empty, or EDITINPROGRESS.
			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = false;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
			if (!key.HasValue || (m_AS400FileInfo.numberOfKeyFields <= 0))
			{
				MoveLast();
				return;
			}
			pFile = (KeyedFile)m_AS400FileInfo.pFile;
			if (pFile != null)
			{
				// On a keyed file the new record becomes current by an exact-key read. Otherwise
				// the cursor goes to the last record.
				m_AS400FileInfo.pRec = pFile.read(key.Value.pKey, (int)SearchType.EQ);
				return;
			}
			MoveLast();
		}

		/// <summary>
		/// A deleted record cannot be updated. Without updateAllowed, which is false after an
		/// update, add or MoveToEOF, the file's read() is called before update. A move sets the
		/// flag true again.
		/// </summary>
		private void UpdateRecord()
		{
			if (m_AS400FileInfo.OpenType == DDMOpenType.DDM_READ_ONLY)
			{
				throw new DatabaseException(DbErrorCode.ACCESSDENIED);
			}
			else if (m_AS400FileInfo.editMode == DDMEditMode.EDIT_NONE)
			{
				// Do nothing
				return;
			}
			else if (m_AS400FileInfo.editMode == DDMEditMode.EDIT_DELETE)
			{
				throw new DatabaseException(DbErrorCode.RECORDDELETED);
			}

			if (!m_AS400FileInfo.updateAllowed)
			{
				m_AS400FileInfo.pFile.read();
			}
			m_AS400FileInfo.pFile.update(m_AS400FileInfo.pRec);
			m_AS400FileInfo.bof = false;
			m_AS400FileInfo.eof = false;
			m_AS400FileInfo.updateAllowed = false;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}

		/// <summary>
		/// Deletes the record at the file cursor and leaves no current record. updateAllowed stays
		/// true and editMode returns to EDIT_NONE.
		/// </summary>
		private void DeleteRecord()
		{
			if (m_AS400FileInfo.OpenType == DDMOpenType.DDM_READ_ONLY)
			{
				throw new DatabaseException(DbErrorCode.ACCESSDENIED);
			}
			else if (m_AS400FileInfo.editMode == DDMEditMode.EDIT_DELETE)
			{
				throw new DatabaseException(DbErrorCode.RECORDDELETED);
			}

			m_AS400FileInfo.pFile.deleteCurrentRecord();

			m_AS400FileInfo.pRec = null;
			m_AS400FileInfo.updateAllowed = true;
			m_AS400FileInfo.editMode = DDMEditMode.EDIT_NONE;
		}
		#endregion

		/// <summary>
		/// One entry of the Errors table: the message prefix to match and the code it yields.
		/// </summary>
		struct DDMError
		{
			public DbErrorCode ErrorCode;

			public string MessageCode;
		}

		/// <summary>
		/// Couples the scratch record built by CreateKey with the key fields taken from it. Only
		/// pKey is used when reading.
		/// </summary>
		struct Key
		{
			public Record pRec;
			public CArray<CObject> pKey;
		}
		/// <summary>
		/// The file must already be open and described in as400FileInfo. This object then shares
		/// and mutates that state.
		/// </summary>
		internal DdmDatabaseRecordSetV2(DdmDatabaseConnectionV2 connection, string source, AS400FileInfo as400FileInfo) : base(connection, source)
		{
			m_Connection = connection;
			m_Fields = new List<DdmDatabaseFieldV2>();
			m_AS400FileInfo = as400FileInfo;
		}

		/// <summary>
		/// Can be called more than once, since it returns early after the first call has cleared
		/// m_Connection. After it runs, the other public members throw _ERROR.
		/// </summary>
		protected internal virtual void Disconnect()
		{
			if (m_Connection == null)
			{
				return;
			}

			// If edit mode != EDIT_NONE then nasty things may happend (i.e. we just dissapear without writing the data back to the server)
			// so throw the EDITINPROGRESS if edit mode is an issue
			if ((m_AS400FileInfo.editMode == DDMEditMode.EDIT_ADD) || (m_AS400FileInfo.editMode == DDMEditMode.EDIT_INPROGRESS))
			{
				throw new DatabaseException(DbErrorCode.EDITINPROGRESS);
			}
			// The file is closed and released before the connection reference is dropped.
			m_AS400FileInfo.pFile.close();
			m_AS400FileInfo.pFile = null;
			m_Connection = null;
		}

		/// <summary>
		/// Message text starting with CPF or DDM defaults to _ERROR, and any other text defaults to
		/// SERVERERROR. An empty message gives _ERROR. The Errors table then overrides by prefix.
		/// For example, "CPF5006 ..." matches an entry and gives _EOF, while "CPF9999 ..." stays
		/// _ERROR.
		/// </summary>
		private DbErrorCode GetLastError(Exception e)
		{
			DbErrorCode DDMError;

			string errorText = e.getMessage().c_str();

			if (string.IsNullOrEmpty(errorText))
			{
				return DbErrorCode._ERROR;
			}

			// The CPF/DDM prefix test ignores case, while the table match below is ordinal and
			// case-sensitive.
			if (errorText.StartsWith("CPF", System.StringComparison.OrdinalIgnoreCase) || errorText.StartsWith("DDM", System.StringComparison.OrdinalIgnoreCase))
			{
				DDMError = DbErrorCode._ERROR;
			}
			else
			{
				DDMError = DbErrorCode.SERVERERROR;
			}

			foreach (var item in Errors)
			{
				if (item.MessageCode == null)
				{
					break;
				}
				if (string.CompareOrdinal(errorText, 0, item.MessageCode, 0, item.MessageCode.Length) == 0)
				{
					DDMError = item.ErrorCode;
					break;
				}
			}
			return DDMError;
		}

		/// <summary>
		/// Advances columnIndex to the next field flagged as a key. Callers start it at -1 to find
		/// the first one. It returns true when the fields run out and false when a key field was
		/// found, which is the reverse of a usual "found" flag.
		/// </summary>
		bool GetNextKeyField( ref int columnIndex)
		{
			do
			{
				columnIndex++;
				if (columnIndex >= m_AS400FileInfo.numberOfFields)
				{
					return true;
				}
			} while (!m_AS400FileInfo.pFieldInfo[columnIndex].bKeyField);

			return false;


		}
	}
}
