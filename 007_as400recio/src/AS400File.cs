using System;

namespace as400recio
{
	/// <summary>
	/// A database file member on the host, read and written record by record over DDM. It holds
	/// the open file's declared name, the replies of the last request and, for a file opened
	/// read-only with a blocking factor above 1, a cache of the block of records last read.
	/// KeyedFile adds access by key and SequentialFile access by record number.
	/// A read returns the record; at the end or beginning of the file the host's message
	/// (CPF5001 and the like) comes back as an AS400Exception.
	/// </summary>
	public abstract class AS400File : Object
	{
		public const int READ_ONLY = 0;
		public const int READ_WRITE = 1;
		public const int WRITE_ONLY = 2;

		public const int COMMIT_LOCK_LEVEL_ALL = 0;
		public const int COMMIT_LOCK_LEVEL_CHANGE = 1;
		public const int COMMIT_LOCK_LEVEL_CURSOR_STABILITY = 2;
		public const int COMMIT_LOCK_LEVEL_NONE = 3;
		public const int COMMIT_LOCK_LEVEL_DEFAULT = 4;

		/// <summary>
		/// S38OPTL get types by position (by key and by record number are in KeyedFile and
		/// SequentialFile).
		/// </summary>
		protected const int TYPE_GET_FIRST = 0x01;
		protected const int TYPE_GET_LAST = 0x02;
		protected const int TYPE_GET_NEXT = 0x03;
		protected const int TYPE_GET_PREVIOUS = 0x04;
		protected const int TYPE_GET_RRN = 0x08;
		protected const int TYPE_GET_SAME = 0x11;

		/// <summary>S38OPTL data options: return the record, or only move the cursor.</summary>
		protected const int DATA_RETURNED = 0x00;
		protected const int DATA_NOT_RETURNED = 0x01;

		/// <summary>
		/// Open feedback (S38OPNFB) offsets in the reply: record length, number of records in the
		/// member at open, and record increment (the length of one record entry in an S38BUF:
		/// the record data followed by its 4-byte relative record number).
		/// </summary>
		private const int OPNFB_RECORD_LENGTH = 41;
		private const int OPNFB_NUMBER_OF_RECORDS = 45;
		private const int OPNFB_RECORD_INCREMENT = 71;

		private const int UFCB_LENGTH = 48;
		private const int BLOCK_BYTES = 8192;

		private static readonly string[] LOCK_STATES = { "*SHRRD", "*SHRNUP", "*SHRUPD", "*EXCLRD", "*EXCL", "*EXCL" };
		private static int dclNameCounter_;

		public RecordFormat pRecordFormat_;
		/// <summary>
		/// The records the last read returned; the first is the current record.
		/// </summary>
		public CArray<Record> records_ = new CArray<Record>();

		protected bool isOpen_;
		protected bool cacheRecords_;
		protected DDMRecordCache cache_ = new DDMRecordCache();
		protected CArray<DDMDataStream> replys_ = new CArray<DDMDataStream>();
		protected AS400 system_;
		protected AS400Server server_;
		protected int openType_;
		protected CByteArray dclName_ = new CByteArray();

		private CString library_ = new CString();
		private CString file_ = new CString();
		private CString member_ = new CString();
		private int blockingFactor_;
		private int recordLength_;
		private int recordIncrement_;
		private int numberOfRecords_;
		private int cacheDirection_ = DDMRecordCache.FORWARD;

		protected AS400File()
		{
		}

		/// <summary>
		/// name is the integrated file system path of the file or member, such as
		/// "/QSYS.LIB/MYLIB.LIB/MYFILE.FILE"; a file path means its first member.
		/// </summary>
		protected AS400File(AS400 system, CString name)
		{
			system_ = system ?? throw new NullPointerException("system");
			QSYSObjectPathName path = new QSYSObjectPathName(name);
			if (!path.getObjectType().Equals("FILE") && !path.getObjectType().Equals("MBR"))
			{
				throw new IllegalPathNameException(name, IllegalPathNameException.OBJECT_TYPE_NOT_VALID);
			}
			library_ = path.getLibraryName();
			file_ = path.getObjectName();
			member_ = path.getObjectType().Equals("FILE") ? new CString("*FIRST") : path.getMemberName();
		}

		public override void Dispose()
		{
			if (isOpen_)
			{
				close();
			}
			base.Dispose();
		}

		public abstract void open(int openType, int blockingFactor, int commitLockLevel);

		public abstract void readAll(CArray<Record> recordsArray);

		public bool isOpen()
		{
			return isOpen_;
		}

		public CString getLibraryName()
		{
			return new CString(library_);
		}

		public CString getFileName()
		{
			return new CString(file_);
		}

		public CString getMemberName()
		{
			return new CString(member_);
		}

		/// <summary>
		/// The number of records in the member when it was opened.
		/// </summary>
		public int getNumberOfRecords()
		{
			return numberOfRecords_;
		}

		public void setRecordFormat(RecordFormat recordFormat)
		{
			if (recordFormat == null)
			{
				throw new NullPointerException("recordFormat");
			}
			if (isOpen_)
			{
				throw new ExtendedIllegalStateException("recordFormat", ExtendedIllegalStateException.PROPERTY_NOT_CHANGED);
			}
			pRecordFormat_ = recordFormat;
		}

		/// <summary>
		/// Opens the member: accessType "key" reads it by its keyed access path, "seq" in arrival
		/// sequence. Caching is used for a read-only open with a blocking factor above 1.
		/// </summary>
		protected void openFile(int openType, int blockingFactor, int commitLockLevel, string accessType)
		{
			if (isOpen_)
			{
				throw new ExtendedIllegalStateException(ExtendedIllegalStateException.OBJECT_CAN_NOT_BE_OPEN);
			}
			connect();
			dclName_ = newDclName();
			CByteArray ufcb = createUFCB(openType, blockingFactor, commitLockLevel, accessType == "key");
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38OPEN(ufcb, dclName_), server_.newCorrelationId());
			checkReply(DDMTerm.S38OPNFB);
			DDMDataStream feedback = replys_[0];
			recordLength_ = feedback.get16bit(OPNFB_RECORD_LENGTH);
			numberOfRecords_ = feedback.get32bit(OPNFB_NUMBER_OF_RECORDS);
			recordIncrement_ = feedback.get16bit(OPNFB_RECORD_INCREMENT);
			if (recordIncrement_ < recordLength_ + 4)
			{
				throw new InternalErrorException(InternalErrorException.DATA_STREAM_UNKNOWN, recordIncrement_);
			}
			openType_ = openType;
			blockingFactor_ = blockingFactor;
			cacheRecords_ = openType == READ_ONLY && blockingFactor > 1;
			cache_.setIsEmpty();
			records_.RemoveAll();
			isOpen_ = true;
		}

		/// <summary>
		/// Closes the member; a file that is not open is left as it is.
		/// </summary>
		public void close()
		{
			if (!isOpen_)
			{
				return;
			}
			isOpen_ = false;
			cache_.setIsEmpty();
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38CLOSE(dclName_), server_.newCorrelationId());
			checkReply(DDMTerm.S38IOFB);
		}

		public Record readFirst()
		{
			checkOpen();
			if (cacheRecords_)
			{
				return readBlock(TYPE_GET_FIRST, DDMRecordCache.FORWARD);
			}
			return readRecord(TYPE_GET_FIRST);
		}

		public Record readLast()
		{
			checkOpen();
			if (cacheRecords_)
			{
				return readBlock(TYPE_GET_LAST, DDMRecordCache.BACKWARD);
			}
			return readRecord(TYPE_GET_LAST);
		}

		public Record readNext()
		{
			checkOpen();
			if (cacheRecords_)
			{
				if (!cache_.isEmpty() && !cache_.isEndOfCache())
				{
					return current(cache_.getNext());
				}
				syncCursorWithCache(DDMRecordCache.FORWARD);
				return readBlock(TYPE_GET_NEXT, DDMRecordCache.FORWARD);
			}
			return readRecord(TYPE_GET_NEXT);
		}

		public Record readPrevious()
		{
			checkOpen();
			if (cacheRecords_)
			{
				if (!cache_.isEmpty() && !cache_.isBeginningOfCache())
				{
					return current(cache_.getPrevious());
				}
				syncCursorWithCache(DDMRecordCache.BACKWARD);
				return readBlock(TYPE_GET_PREVIOUS, DDMRecordCache.BACKWARD);
			}
			return readRecord(TYPE_GET_PREVIOUS);
		}

		/// <summary>
		/// Reads the record under the cursor again.
		/// </summary>
		public Record read()
		{
			checkOpen();
			if (cacheRecords_ && cache_.getCurrent() != null)
			{
				return current(cache_.getCurrent());
			}
			return readRecord(TYPE_GET_SAME);
		}

		/// <summary>
		/// Moves the cursor one record on without reading it. At the last record the cursor is
		/// left after the end of the file.
		/// </summary>
		public void positionCursorToNext()
		{
			positionCursorToNextOrPrevious(DDMRecordCache.FORWARD);
		}

		/// <summary>
		/// Moves the cursor one record back without reading it. At the first record the cursor
		/// is left before the beginning of the file.
		/// </summary>
		public void positionCursorToPrevious()
		{
			positionCursorToNextOrPrevious(DDMRecordCache.BACKWARD);
		}

		public void positionCursorAfterLast()
		{
			checkOpen();
			cache_.setIsEmpty();
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38FEOD(dclName_), server_.newCorrelationId());
			checkReply(DDMTerm.S38IOFB);
		}

		/// <summary>
		/// Replaces the record under the cursor, which a read must have locked (a file opened
		/// for writing reads with the update share option).
		/// </summary>
		public virtual void update(Record record)
		{
			checkOpen();
			if (record == null)
			{
				throw new NullPointerException("record");
			}
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38UPDAT(dclName_, TYPE_GET_SAME, shareOption(), DATA_RETURNED), recordBuffer(record), server_.newCorrelationId());
			checkReply(DDMTerm.S38IOFB);
		}

		/// <summary>
		/// Adds the record at the end of the member.
		/// </summary>
		public void write(Record record)
		{
			checkOpen();
			if (record == null)
			{
				throw new NullPointerException("record");
			}
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38PUTM(dclName_), recordBuffer(record), server_.newCorrelationId());
			checkReply(DDMTerm.S38IOFB);
			numberOfRecords_++;
		}

		public void deleteCurrentRecord()
		{
			checkOpen();
			cache_.setIsEmpty();
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38DEL(dclName_), server_.newCorrelationId());
			checkReply(DDMTerm.S38IOFB);
			numberOfRecords_--;
		}

		/// <summary>
		/// Locks the file for this connection with ALCOBJ; lockType 0 to 5 is read allowing shared
		/// write, read allowing shared read, write allowing shared write, write allowing shared
		/// read, read exclusive and write exclusive.
		/// </summary>
		public void @lock(int lockType)
		{
			if (lockType < 0 || lockType >= LOCK_STATES.Length)
			{
				throw new ExtendedIllegalArgumentException("lockType", ExtendedIllegalArgumentException.RANGE_NOT_VALID);
			}
			connect();
			runCommand(new CString("ALCOBJ OBJ((") + library_ + "/" + file_ + " *FILE " + LOCK_STATES[lockType] + " " + member_ + "))");
		}

		public bool isCommitmentControlStarted()
		{
			connect();
			return server_.isCommitmentControlStarted();
		}

		/// <summary>
		/// Starts commitment control for the connection with lock level ALL, CHANGE or CURSOR
		/// STABILITY (DEFAULT is CHANGE).
		/// </summary>
		public void startCommitmentControl(int commitLockLevel)
		{
			string level;
			switch (commitLockLevel)
			{
				case COMMIT_LOCK_LEVEL_ALL:
					level = "*ALL";
					break;
				case COMMIT_LOCK_LEVEL_CHANGE:
				case COMMIT_LOCK_LEVEL_DEFAULT:
					level = "*CHG";
					break;
				case COMMIT_LOCK_LEVEL_CURSOR_STABILITY:
					level = "*CS";
					break;
				default:
					throw new ExtendedIllegalArgumentException("commitLockLevel", ExtendedIllegalArgumentException.RANGE_NOT_VALID);
			}
			if (isCommitmentControlStarted())
			{
				throw new ExtendedIllegalStateException(ExtendedIllegalStateException.COMMITMENT_CONTROL_ALREADY_STARTED);
			}
			runCommand(new CString("STRCMTCTL LCKLVL(") + level + ") CMTSCOPE(*JOB)");
			server_.setCommitmentControlStarted(true);
		}

		public void endCommitmentControl()
		{
			connect();
			runCommand(new CString("ENDCMTCTL"));
			server_.setCommitmentControlStarted(false);
		}

		public void commit()
		{
			endUnitOfWork(DDMTerm.CMMUOW);
		}

		public void rollback()
		{
			endUnitOfWork(DDMTerm.RLLBCKUOW);
		}

		/// <summary>
		/// Sends request, with its chained object if there is one, and reads every reply of the
		/// chain into replys_.
		/// </summary>
		protected void sendRequestAndReceiveReplies(DDMDataStream request, int correlationId)
		{
			sendRequestAndReceiveReplies(request, null, correlationId);
		}

		protected void sendRequestAndReceiveReplies(DDMDataStream request, DDMDataStream chainedObject, int correlationId)
		{
			replys_.RemoveAll();
			request.setIsChained(chainedObject != null);
			server_.send(request, correlationId);
			if (chainedObject != null)
			{
				server_.send(chainedObject, correlationId);
			}
			DDMDataStream reply;
			do
			{
				reply = server_.receive(correlationId);
				replys_.Add(reply);
			}
			while (reply.isChained());
		}

		/// <summary>
		/// Makes a record of each entry of the S38BUF replies, numbered with the relative record
		/// number that follows its data. Replies without records raise the host's error.
		/// </summary>
		protected void processReadReply(CArray<DDMDataStream> replys, CArray<Record> recordArray)
		{
			recordArray.RemoveAll();
			bool hasBuffer = false;
			for (int i = 0; i < replys.GetSize(); i++)
			{
				DDMDataStream reply = replys[i];
				if (reply.getCodePoint() != DDMTerm.S38BUF)
				{
					continue;
				}
				hasBuffer = true;
				int end = DDMDataStream.HEADER_LENGTH + reply.get16bit(DDMDataStream.HEADER_LENGTH);
				for (int offset = DDMDataStream.HEADER_LENGTH + 4; offset + recordIncrement_ <= end; offset += recordIncrement_)
				{
					Record record = pRecordFormat_.getNewRecord(reply.data_, offset);
					record.setRecordNumber(BinaryConverter.byteArrayToInt(reply.data_, offset + recordLength_));
					recordArray.Add(record);
				}
			}
			if (!hasBuffer)
			{
				checkReply(DDMTerm.S38BUF);
			}
			records_.Copy(recordArray);
		}

		/// <summary>
		/// Raises the error the reply at index reports: the host messages (S38MSGRM) from there
		/// on as an AS400Exception, any other reply as an InternalErrorException with its code
		/// point.
		/// </summary>
		protected void handleErrorReply(CArray<DDMDataStream> replys, int index)
		{
			DDMDataStream reply = replys[index];
			if (reply.getCodePoint() != DDMTerm.S38MSGRM)
			{
				throw new InternalErrorException(InternalErrorException.UNKNOWN, reply.getCodePoint());
			}
			CArray<AS400Message> messages = new CArray<AS400Message>();
			for (int i = index; i < replys.GetSize(); i++)
			{
				if (replys[i].getCodePoint() == DDMTerm.S38MSGRM)
				{
					messages.Append(new DDMAS400MessageReply(system_, replys[i].data_).getAS400MessageList());
				}
			}
			throw new AS400Exception(messages);
		}

		/// <summary>
		/// Opens the member read-only, reads all its records in blocks and closes it again.
		/// </summary>
		protected void readAllRecords(string accessType, CArray<Record> recordsArray)
		{
			recordsArray.RemoveAll();
			openFile(READ_ONLY, 0, COMMIT_LOCK_LEVEL_NONE, accessType);
			try
			{
				int count = Math.Max(1, BLOCK_BYTES / recordIncrement_);
				CArray<Record> block = new CArray<Record>();
				for (int type = TYPE_GET_FIRST; ; type = TYPE_GET_NEXT)
				{
					sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38GETM(dclName_, type, 0, DATA_RETURNED, count), server_.newCorrelationId());
					if (replys_[0].getCodePoint() != DDMTerm.S38BUF && isEndOfFileReply())
					{
						break;
					}
					processReadReply(replys_, block);
					if (block.GetSize() == 0)
					{
						break;
					}
					recordsArray.Append(block);
				}
			}
			finally
			{
				close();
			}
		}

		/// <summary>
		/// Replaces the cached block; null empties the cache.
		/// </summary>
		protected void refreshCache(CArray<Record> records, int direction, bool containsFirstRecord, bool containsLastRecord)
		{
			cache_.refresh(records, direction, containsFirstRecord, containsLastRecord);
			cacheDirection_ = direction;
		}

		protected void checkOpen()
		{
			if (!isOpen_)
			{
				throw new ExtendedIllegalStateException(ExtendedIllegalStateException.OBJECT_MUST_BE_OPEN);
			}
		}

		private Record readRecord(int type)
		{
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38GET(dclName_, type, shareOption(), DATA_RETURNED), server_.newCorrelationId());
			CArray<Record> records = new CArray<Record>();
			processReadReply(replys_, records);
			return records[0];
		}

		/// <summary>
		/// Reads up to a blocking factor of records from type on into the cache and returns the
		/// first one read.
		/// </summary>
		private Record readBlock(int type, int direction)
		{
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38GETM(dclName_, type, shareOption(), DATA_RETURNED, blockingFactor_), server_.newCorrelationId());
			CArray<Record> records = new CArray<Record>();
			processReadReply(replys_, records);
			refreshCache(records, direction, type == TYPE_GET_FIRST, type == TYPE_GET_LAST);
			return current(cache_.getCurrent());
		}

		private void positionCursorToNextOrPrevious(int direction)
		{
			checkOpen();
			if (cacheRecords_ && !cache_.isEmpty())
			{
				if (direction == DDMRecordCache.FORWARD ? !cache_.isEndOfCache() : !cache_.isBeginningOfCache())
				{
					current(direction == DDMRecordCache.FORWARD ? cache_.getNext() : cache_.getPrevious());
					return;
				}
				syncCursorWithCache(direction);
				cache_.setIsEmpty();
			}
			int type = direction == DDMRecordCache.FORWARD ? TYPE_GET_NEXT : TYPE_GET_PREVIOUS;
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38GET(dclName_, type, shareOption(), DATA_NOT_RETURNED), server_.newCorrelationId());
			if (!isEndOfFileReply())
			{
				checkReply(DDMTerm.S38IOFB);
			}
		}

		/// <summary>
		/// The host's cursor stands on the last record of a block read forwards and on the first
		/// of one read backwards. Before reading on from the cache the other way, the host cursor
		/// is put back on the current cached record.
		/// </summary>
		private void syncCursorWithCache(int direction)
		{
			Record current = cache_.getCurrent();
			if (current == null || cacheDirection_ == direction)
			{
				return;
			}
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38GETD(dclName_, pRecordFormat_, TYPE_GET_RRN, shareOption(), DATA_NOT_RETURNED, current.getRecordNumber(), system_), server_.newCorrelationId());
			checkReply(DDMTerm.S38IOFB);
		}

		private Record current(Record record)
		{
			records_.RemoveAll();
			if (record != null)
			{
				records_.Add(record);
			}
			return record;
		}

		/// <summary>
		/// Whether the replies report the end or beginning of the file (CPF5001), the only
		/// message that ends a scan quietly.
		/// </summary>
		private bool isEndOfFileReply()
		{
			for (int i = 0; i < replys_.GetSize(); i++)
			{
				if (replys_[i].getCodePoint() == DDMTerm.S38MSGRM)
				{
					return new DDMAS400MessageReply(system_, replys_[i].data_).getAS400Message().getID().Equals("CPF5001");
				}
			}
			return false;
		}

		/// <summary>
		/// Raises the error of the first message reply, or of the first reply when it is not the
		/// expected one.
		/// </summary>
		private void checkReply(int expectedCodePoint)
		{
			for (int i = 0; i < replys_.GetSize(); i++)
			{
				if (replys_[i].getCodePoint() == DDMTerm.S38MSGRM)
				{
					handleErrorReply(replys_, i);
				}
			}
			if (replys_[0].getCodePoint() != expectedCodePoint)
			{
				handleErrorReply(replys_, 0);
			}
		}

		private int shareOption()
		{
			return openType_ == READ_ONLY ? 0 : 3;
		}

		private DDMDataStream recordBuffer(Record record)
		{
			return DDMRequestDataStream.getObjectS38BUF(record.getContents());
		}

		/// <summary>
		/// Runs a CL command in the server job; a message of severity 30 or more fails it.
		/// </summary>
		private void runCommand(CString command)
		{
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestS38CMD(command, system_), server_.newCorrelationId());
			for (int i = 0; i < replys_.GetSize(); i++)
			{
				if (replys_[i].getCodePoint() != DDMTerm.S38MSGRM)
				{
					continue;
				}
				CArray<AS400Message> messages = new DDMAS400MessageReply(system_, replys_[i].data_).getAS400MessageList();
				for (int m = 0; m < messages.GetSize(); m++)
				{
					if (messages[m].getSeverity() >= 30)
					{
						throw new AS400Exception(messages);
					}
				}
			}
		}

		private void endUnitOfWork(int codePoint)
		{
			connect();
			sendRequestAndReceiveReplies(DDMRequestDataStream.getRequestUnitOfWork(codePoint), server_.newCorrelationId());
			checkReply(DDMTerm.ENDUOWRM);
		}

		private void connect()
		{
			if (system_ == null)
			{
				throw new ExtendedIllegalStateException("system", ExtendedIllegalStateException.PROPERTY_NOT_SET);
			}
			if (server_ == null || !server_.connected())
			{
				server_ = system_.connect("as-ddm");
				if (server_ == null)
				{
					throw new SocketException(new CString("as-ddm is not available"));
				}
			}
		}

		/// <summary>
		/// A declared name unique in this process: "RLA" and five digits, in the host CCSID.
		/// </summary>
		private CByteArray newDclName()
		{
			int number = System.Threading.Interlocked.Increment(ref dclNameCounter_) % 100000;
			return toHostBytes("RLA" + number.ToString("D5"), 8);
		}

		/// <summary>
		/// The user file control block: file, library and member names, record format name,
		/// open options (0x20 read, 0x10 write, 0x08 update, 0x04 delete), keyed (1) or arrival
		/// sequence (0) access, blocking factor and commit lock level.
		/// </summary>
		private CByteArray createUFCB(int openType, int blockingFactor, int commitLockLevel, bool keyed)
		{
			CByteArray ufcb = new CByteArray();
			ufcb.SetSize(UFCB_LENGTH);
			_System.arraycopy(toHostBytes(file_.c_str(), 10), 0, ufcb, 0, 10);
			_System.arraycopy(toHostBytes(library_.c_str(), 10), 0, ufcb, 10, 10);
			_System.arraycopy(toHostBytes(member_.c_str(), 10), 0, ufcb, 20, 10);
			_System.arraycopy(toHostBytes(pRecordFormat_.getName().c_str(), 10), 0, ufcb, 30, 10);
			ufcb[40] = (byte)(openType == READ_ONLY ? 0x20 : openType == WRITE_ONLY ? 0x10 : 0x3C);
			ufcb[41] = (byte)(keyed ? 1 : 0);
			BinaryConverter.unsignedShortToByteArray(blockingFactor, ufcb, 42);
			ufcb[44] = (byte)commitLockLevel;
			return ufcb;
		}

		/// <summary>
		/// text in the host CCSID, cut or filled with blanks to length bytes.
		/// </summary>
		private CByteArray toHostBytes(string text, int length)
		{
			CByteArray bytes = new CByteArray();
			bytes.SetSize(length);
			new AS400Text(length, system_.getCcsid(), 'A').toBytes(new CString(text), bytes, 0);
			return bytes;
		}
	}
}
