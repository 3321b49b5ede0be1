using System;

namespace as400recio {
	public class KeyedFile : AS400File {
		/// <summary>
		/// Maps search type (KEY_EQ..KEY_LE, indices 0-4) to the request type code; index 0 is used
		/// for every exact-match positioning.
		/// </summary>
		private static int[] TYPE_TABLE = new int[] { 11, 13, 12, 9, 10 };

		/// <summary>
		/// Order must match TYPE_TABLE, since the enum value is used as the index.
		/// </summary>
		public enum AnonymousEnum {
			KEY_EQ,
			KEY_GT,
			KEY_GE,
			KEY_LT,
			KEY_LE
		}

		//
		// Constructors
		//
		public KeyedFile()
		{
		}
		
		public KeyedFile(AS400 system, CString name) : base(system, name)
		{
		}
		//
		// Instance methods
		//

		public bool  compareKeys(CArray<CObject> key, CArray<CObject> recKey)
		{
			// A search key with more fields than the record key can never match.
			if (key.GetSize() > recKey.GetSize()) {
				return false;
			}
			bool equal = true;
			int letter1SearchPos = 0;
			int letter2SearchPos = 0;
			// Key field descriptions come from the first record format only.
			RecordFormat pRecFmt = records_[0].getRecordFormat();
			// Stops at the first mismatching field; fields beyond key's length are ignored, so a
			// partial key matches on its prefix.
			for (int i = 0; i < key.GetSize() && equal; i++) {
				// Byte-array fields (hex, packed and similar) compare byte by byte and must also
				// have equal length.
				if (key[i] is CByteArray pkey && recKey[i] is CByteArray precKey) {
					if (pkey.GetSize() != precKey.GetSize()) {
						equal = false;
					}
					else {
						for (int x = 0; x < pkey.GetSize(); x++) {
							if (pkey[x] != precKey[x]) {
								equal = false;
								break;
							}
						}
					}
				}
				else {
					VariableLengthFieldDescription temp = pRecFmt.getKeyFieldDescription(i) as VariableLengthFieldDescription;
					if (temp != null) {
						CString str1 = key[i] as CString;
						CString str2 = recKey[i] as CString;
						// A variable-length field whose value is not a CString makes the keys
						// unequal.
						if (str1 == null || str2 == null) {
							return false;
						}
						// Two empty strings count as equal without further checks.
						if (!str1.Equals("") || !str2.Equals("")) {
							// Variable-length fields compare with trailing blanks removed, so "AB"
							// equals "AB  ".
							if (temp.isVariableLength()) {
								letter1SearchPos = str1.GetLength() - 1;
								while (letter1SearchPos >= 0 && str1.GetAt(letter1SearchPos) == ' ') {
									letter1SearchPos--;
								}
								letter2SearchPos = str2.GetLength() - 1;
								while (letter2SearchPos >= 0 && str2.GetAt(letter2SearchPos) == ' ') {
									letter2SearchPos--;
								}
								// Search positions stop at -1 for an all-blank string, giving an
								// empty prefix.
								if (str1.Substring(0, letter1SearchPos + 1) != str2.Substring(0, letter2SearchPos + 1)) {
									equal = false;
								}
							}
							else {
								// Fixed-length fields must match exactly, blanks included.
								str1 = key[i] as CString;
								str2 = recKey[i] as CString;
								if (str1 == null || str2 == null) {
									return false;
								}
								if (!str1.Equals(str2.c_str ())) {
									equal = false;
								}
							}
						}
					}
					else if (key[i] is Decimal && recKey[i] is Decimal) {
						// Decimals are compared by value.
						if ((key[i] as Decimal).doubleValue() != (recKey[i] as Decimal).doubleValue()) {
							equal = false;
						}
					}
					else if (key[i] is Number && recKey[i] is Number) {
						// Other numbers (binary, float, double) are compared by value.
						if (!((Number)key[i]).toString().Equals(((Number)recKey[i]).toString())) {
							equal = false;
						}
					}
					else if (!object.Equals(key[i], recKey[i])) {
						equal = false;
					}
				}
			}
			return equal;
		}

		/// <summary>
		/// Positions on an exact key match, then deletes that record; a missing key raises the
		/// server error from positioning.
		/// </summary>
		public void deleteRecord(CArray<CObject> key)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			// The key may be partial but cannot have more fields than the format defines.
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			positionCursorKeyed(key, TYPE_TABLE[0]);
			deleteCurrentRecord();
		}

		//
		// Description: Opens the file for the specified access type, blocking factor, and commit lock level. 
		//
		// Parameters:
		//	openType        openType.READ_ONLY, openType.READ_WRITE, or openType.WRITE_ONLY.
		//	blockingFactor  Blocking factor; if 0, then the system determines the blocking factor.
		//	commitLockLevel Commit lock level; 0, 1, 2, 3, or 4.
		//
		// Example:  If open type is open.READ_WRITE and blocking factor is 0 
		//           and commit lock level is 4, then the file will be opened up 
		//           for reading and writing with the system determing the block 
		//           factoring and commit lock level default to none.  
		//
		public override void open(int openType, int blockingFactor, int commitLockLevel)
		{
			// A record format must be set before opening, since requests are built from it.
			if (pRecordFormat_ == null) {
				throw new ExtendedIllegalStateException("recordFormat", 4);
			}
			// Open type must be 0, 1 or 2.
			if (openType != 0 && openType != 1 && openType != 2) {
				throw new ExtendedIllegalArgumentException("openType", 2);
			}
			if (blockingFactor < 0) {
				throw new ExtendedIllegalArgumentException("blockingFactor", 2);
			}
			// Commit lock level must be in 0-4.
			if (commitLockLevel < 0 || commitLockLevel > 4) {
				throw new ExtendedIllegalArgumentException("commitLockLevel", 2);
			}
			// The "key" tag opens the file for keyed access.
			openFile(openType, blockingFactor, commitLockLevel, "key");
		}


		/** 
		 * Positions the cursor to a file member record specified by key.
		 * @param key       Key, contains java type Character, CString, Decimal, Float or Double if 
		 * 				    key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield. 
		 * @param searchType How the search should be performed. 
		 * <ul>
		 *    <li>KEY_EQ - Position the cursor to the file member record whose
		 *        key fields match the specified key fields exactly.
		 *        If no such record can be found, throw the exception.
		 *    <li>KEY_GT - Position the cursor to the first file member record after
		 *        the file member record represented by the key fields if a matching
		 *        record were to be found.  If no such record can be found throw the exception.
		 *    <li>KEY_GE - Position the cursor to the file member record whose key matches
		 *        the specified key fields.  If no such record can be found, position the
		 *        cursor to the first file member record after the file member record identified
		 *        by the specified key fields.  If no such record can be found throw the exception.
		 *    <li>KEY_LT - Position the cursor to the first file member record that precedes
		 *        the file member record identified by the specified key fields.
		 *        If not such record can be found throw the exception.
		 *    <li>KEY_LE - Position the cursor to the file member record whose key fields match the
		 *        specified key fields.  If no such record can be found, position the cursor to
		 *        the first file member record that precedes the file member record represented
		 *        by the specified key fields.  If no such record can be found throw the exception.
		 * </ul>
		 * @exception IllegalArgumentException If key is null.
		 * @exception InvalidFileTypeException If the file is not a keyed file.
		 **/
		public void positionCursor(CArray<CObject> key, int searchType = (int)AnonymousEnum.KEY_EQ)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			// Search type must index TYPE_TABLE, so only 0-4 are accepted.
			if (searchType < 0 || searchType > 4) {
				throw new ExtendedIllegalArgumentException("searchType", 2);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			// Cached records no longer follow the new cursor position, so the cache is emptied
			// afterwards.
			positionCursorKeyed(key, TYPE_TABLE[searchType]);
			if (cacheRecords_) {
				cache_.setIsEmpty();
			}
		}

		/**
		 * Positions the cursor after the last record in the file member key.
		 * @param key Key, contains java type Character, CString, Decimal, Float or Double if 
		 * 			  key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField 
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield.
		 * @exception IllegalArgumentException
		 * If key is null or does not contain a valid number of fields.
		 * @exception ExtendedIllegalStateException
		 * If the file is not open.
		 **/
		public void positionCursorAfter(CArray<CObject> key)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			// Positions on the exact key first, then steps one record forward.
			positionCursorKeyed(key, TYPE_TABLE[0]);
			if (cacheRecords_) {
				cache_.setIsEmpty();
			}
			positionCursorToNext();
		}

		/**
		 * Positions the cursor before the first record in the file member key.
		 * @param key Key, contains java type Character, CString, Decimal, Float or Double if 
		 * 			  key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField 
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield.
		 * @exception IllegalArgumentException
		 * If key is null or does not contain a valid number of fields.
		 * @exception ExtendedIllegalStateException
		 * If the file is not open.
		 **/
		public void positionCursorBefore(CArray<CObject> key)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			// Positions on the exact key first, then steps one record back.
			positionCursorKeyed(key, TYPE_TABLE[0]);
			if (cacheRecords_) {
				cache_.setIsEmpty();
			}
			positionCursorToPrevious();
		}

		private Record positionCursorKeyed(CArray<CObject> key, int type)
		{
			int returnOption;
			// Open type 0 requests return option 0; any other open type requests option 3.
			if (openType_ == 0) {
				returnOption = 0;
			}
			else {
				returnOption = 3;
			}
			DDMDataStream request = DDMRequestDataStream.getRequestS38GETK(dclName_, pRecordFormat_, type, returnOption, 0, key, system_);
			sendRequestAndReceiveReplies(request, server_.newCorrelationId());
			request = null;
			int cpCode = replys_[0].getCodePoint();
			// When the first reply carries code 54274 and more replies follow, the error detail is
			// in the second reply; any code other than 54277 is treated as an error in the first.
			if (cpCode == 54274 && replys_.GetSize() > 1) {
				handleErrorReply(replys_, 1);
			}
			else if (cpCode != 54277) {
				handleErrorReply(replys_, 0);
			}
			CArray<Record> recordArray = new CArray<Record>();
			processReadReply(replys_, recordArray);
			// Returns the first record parsed; callers of positioning ignore it.
			return recordArray[0];
		}

		public Record read(CArray<CObject> key)
		{
			return read(key, (int)AnonymousEnum.KEY_EQ);
		}

		/** 
		 * Reads a specific file member record specified by key.
		 * @param key Key, contains java type Character, CString, Decimal, Float or Double if 
		 * 			  key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField 
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield.
		 * @param searchType Search operation criteria. Valid search types are 
		 * <ul>
		 * <li>KEY_EQ Position the cursor to the file member record whose key
		 * fields match the specified key fields exactly. If no such record can
		 * be found, throw an exception.
		 * <li>KEY_GT Position the cursor to the first file member record after the
		 * file member record represented by the key fields if a matching record
		 * were to be found. If no such record can be found, throw an exception.
		 * <li>KEY_GE Position the cursor to the file member record whose key fields
		 * match the specified key fields. If no such record can be found, position
		 * the cursor to the first file member record after the file member record
		 * represented by the specified key fields. If no such record can be found,
		 * throw an exception.
		 * <li>KEY_LT Position the cursor to the first file member record that precedes
		 * the file member record represented by the specified key fields. If no such
		 * record can be found, throw an exception.
		 * <li>KEY_LE Position the cursor to the file member record whose key fields
		 * match the specified key fields. If no such record can be found, position
		 * the cursor to the first file member record that precedes the file member
		 * record represented by the specified key fields. If no such record can be
		 * found, throw an exception.
		 * </ul>
		 * @return The record. 
		 * @exception IllegalArgumentException If key is null. 
		 * @exception InvalidFileTypeException If the file is not a keyed file.
		 * @exception InvalidRecordFormatException If the file member does not exist.
		 **/
		public Record read(CArray<CObject> key, int searchType)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (searchType < 0 || searchType > 4) {
				throw new ExtendedIllegalArgumentException("searchType", 2);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			Record pRecord = readKeyedRecord(key, TYPE_TABLE[searchType]);
			if (cacheRecords_) {
				cache_.setIsEmpty();
			}
			return pRecord;
		}

		/**
		 * Reads a file member record after the record in a file member that is identified by key.
		 * @param key Key, contains java type Character, CString, Decimal, Float or Double if 
		 * 			  key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField 
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield.
		 * @return The record in a file member or null if none exists. 
		 * @exception IllegalArgumentException If key is null or does not contain a valid number of fields.
		 * @exception InvalidFileTypeException If the file is not a keyed file.
		 * @exception ExtendedIllegalStateException
		 * If the file is not open.
		 * @exception InvalidRecordFormatException If the record format is not set.
		 **/
		public Record readAfter(CArray<CObject> key)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			positionCursorKeyed(key, TYPE_TABLE[0]);
			if (cacheRecords_) {
				cache_.setIsEmpty();
			}
			return readNext();
		}

		/** 
		 * Reads all of the file member records.
		 * @param recordsArray The array into which the file member records will be read.
		 **/
		public override void readAll(CArray<Record> recordsArray)
		{
			if (isOpen_) {
				throw new ExtendedIllegalStateException(2);
			}
			if (pRecordFormat_ == null) {
				throw new ExtendedIllegalStateException("recordFormat", 4);
			}
			readAllRecords("key", recordsArray);
		}

		/**
		 * Reads the previous record in a file member that precedes the record identified by a specified key.
		 * @param key Key, contains java type Character, CString, Decimal, Float or Double if 
		 * key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField 
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield.
		 * @return The record in the file or null if none exists. 
		 * @exception IllegalArgumentException If key is null or does not contain a valid number of fields.
		 * @exception InvalidFileTypeException If the file is not a keyed file.
		 * @exception ExtendedIllegalStateException
		 * If the file is not open.
		 * @exception InvalidRecordFormatException If the record format is not set.
		 **/
		public Record readBefore(CArray<CObject> key)
		{
			if (key.GetSize() == 0) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (key.GetSize() > pRecordFormat_.getNumberOfKeyFields()) {
				throw new ExtendedIllegalArgumentException("key", 1);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			positionCursorKeyed(key, TYPE_TABLE[0]);
			if (cacheRecords_) {
				cache_.setIsEmpty();
			}
			return readPrevious();
		}

		/// <summary>
		/// Unlike positionCursorKeyed, this does not inspect the reply code before parsing the
		/// record.
		/// </summary>
		private Record readKeyedRecord(CArray<CObject> key, int type)
		{
			int returnOption;
			if (openType_ == 0) {
				returnOption = 0;
			}
			else {
				returnOption = 3;
			}
			DDMDataStream request = DDMRequestDataStream.getRequestS38GETK(dclName_, pRecordFormat_, type, returnOption, 0, key, system_);
			sendRequestAndReceiveReplies(request, server_.newCorrelationId());
			request = null;
			CArray<Record> recordArray = new CArray<Record>();
			processReadReply(replys_, recordArray);
			return recordArray[0];
		}

		/**
		 * Positions the cursor to the instance of the file member key for which the
		 * next file member record is to be read and invokes the readNext() method
		 * to read it. If the next record does not exist, it returns null.
		 * @return The next record in the file member with the matching key or null if there are no more records with the matching key.
		 * @exception IllegalArgumentException 
		 * If key is null or does not contain a valid number of fields.
		 * @exception ExtendedIllegalStateException
		 * If the file is not open.
		 **/
		public Record readNextEqual()
		{
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			CArray<CObject> key;
			// With a cached current record, scans forward record by record until one has the same
			// key.
			if (cacheRecords_ && !cache_.isEmpty()) {
				Record record = null;
				Record currentRecord = cache_.getCurrent();
				if (currentRecord != null) {
					key = currentRecord.getKeyFields();
					try {
						record = readNext();
						while (record != null && !compareKeys(key, record.getKeyFields())) {
							record = readNext();
						}
					}
					catch (AS400Exception e) {
						as400recio.CString id = e.getAS400Message().getID();
						// CPF5025 ends the scan and is reported as null rather than an exception.
						if (id.Equals("CPF5025")) {
							return null;
						}
						throw e;
					}
					return record;
				}
			}
			// Without a cached current record, asks the server for the next equal record using the
			// key of a new empty record.
			key = pRecordFormat_.getNewRecord().getKeyFields();
			return readKeyedRecord(key, 14);
		}

		/**
		 * Positions the cursor to the instance of the file member key for which the previous file
		 * member record is to be read and invokes the readPrevious() method to read it. If the
		 * previous record does not exist, it returns null.
		 * @return The next record in the file member with the matching key or null if there are no more records with the matching key.
		 * @exception IllegalArgumentException 
		 * If key is null or does not contain a valid number of fields.
		 * @exception ExtendedIllegalStateException
		 * If the file is not open.
		 **/
		public Record readPreviousEqual()
		{
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			CArray<CObject> key;
			Record record = null;
			// Same as readNextEqual but scans backwards.
			if (cacheRecords_ && !cache_.isEmpty()) {
				Record currentRecord = cache_.getCurrent();
				if (currentRecord != null) {
					key = currentRecord.getKeyFields();
					try {
						record = readPrevious();
						while (record != null && !compareKeys(key, record.getKeyFields())) {
							record = readPrevious();
						}
					}
					catch (AS400Exception e) {
						as400recio.CString id = e.getAS400Message().getID();
						if (id.Equals("CPF5025")) {
							return null;
						}
						throw e;
					}
					return record;
				}
			}
			key = pRecordFormat_.getNewRecord().getKeyFields();
			// Request type 15 is the backward counterpart of type 14.
			return readKeyedRecord(key, 15);
		}

		/** 
		 * Updates the record whose key fields match the specified key exactly.
		 * @param key       Key, contains java type Character, CString, Decimal, Float or Double if 
		 * 				    key field object is CharacterField, StringField, ZonedDecimal, FloatField or DoubleField 
		 * and byte array if key field object is ByteArrayField, HexField, PackedDecimal or FixedLengthfield. 
		 * @param record    The record.
		 **/
		public void update(CArray<CObject> key, Record record)
		{
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			// Update acts on the record the cursor lands on, so the exact-key positioning must
			// come first.
			positionCursor(key, (int)AnonymousEnum.KEY_EQ);
			base.update(record);
		}

		/**
		 * Update a record.
		 * @param record The record.
		 * @exception IllegalArgumentException
		 * If record is null.
		 * @exception IOException If an error occurs while communicating with the server.
		 * @exception InvalidRecordFormatException
		 * If the record format is not the same as the record format for the file.
		 **/
		public override void update(Record record)
		{
			base.update(record);
		}

		public void update(CArray<CObject> key, Record record, int searchType)
		{
			if (searchType < 0 || searchType > 4) {
				throw new ExtendedIllegalArgumentException("searchType", 2);
			}
			if (!isOpen_) {
				throw new ExtendedIllegalStateException(3);
			}
			// With a non-exact search type, the record updated may not have the given key.
			positionCursor(key, searchType);
			base.update(record);
		}
	}
}
