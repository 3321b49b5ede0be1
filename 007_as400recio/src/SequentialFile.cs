using System;
using System.IO;
using System.Linq;


namespace as400recio
{
    // http://publib.boulder.ibm.com/iseries/v5r2/ic2924/index.htm?info/rzahh/rzahhofidsxml.htm
    // http://www-03.ibm.com/systems/resources/systems_i_os_i5os_documentation_openserviceap_rzahu.pdf
    public class SequentialFile : AS400File
    {


        //Creates an instance of a SequentialFile Object
        public SequentialFile()
        {

        }

        /// <summary>
        /// Creates an instance of a SequentialFile object with the specified
        /// system and file path
        /// </summary>
        /// <param name="system">AS400 System on which to find the file. </param>
        /// <param name="name">Name of the Sequential File.  This would be the path
        /// to the file in the Integrated File System (IFS).
        /// (for example "/QSYS.LIB/QGPL.LIB/QSQCODE.FILE").</param>
        public SequentialFile(AS400 system, String name)
        : this(system, new CString(name))
        {
        }
        /// <summary>
        /// /Creates an instance of a SequentialFile object with the specified
        /// system and file path
        /// </summary>
        /// <param name="system">AS400 System on which to find the file.</param>
        /// <param name="name">Name of the Sequential File.  This would be the path
        /// to the file in the Integrated File System (IFS).
        /// (for example "/QSYS.LIB/QGPL.LIB/QPCODE.FILE").</param>
        public SequentialFile(AS400 system, CString name)
        : base(system, name)
        {
        }

        /// <summary>
        /// This method deletes a single record, specified by the record number, from
        /// the file.This method does not close the file.
        /// </summary>
        /// <param name="recordNumber"> Relative number of the record to be deleted
        /// from the file starting with 1 for the first record. </param>
        /// <exception cref="ExtendedIllegalStateException"> if the file is not open or the record format
        /// has not been set. </exception>
        /// <exception cref="ExtendedIllegalArgumentException">  If the value of record
        /// number is less than one. </exception>
        /// <exception cref="AS400Exception">  If the AS400 system returns an error
        ///  message. </exception>
        /// <exception cref="AS400SecurityException">  If a security or authority error
        /// occurs. </exception>
        /// <exception cref="ConnectionDroppedException">  If the connection is dropped
        /// unexpectedly. </exception>
        /// <exception cref="ErrorCompletingRequestException">  If an error occurs
        /// while the request is being completed. </exception>
        /// <exception cref="InterruptedException">  If this thread is interrupted. </exception>
        /// <exception cref="IOException">  If an error occurs while communicating with
        /// the server. </exception>
        /// <exception cref="ObjectDoesNotExistException">  If the host file attribute
        /// is not valid. </exception>
        /// <exception cref="RequestNotSupportedException">  If an error occurs while
        /// the request is being processed by the server.</exception>
        public void deleteRecord(int recordNumber)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                // Positioning and deleting both need an open file, so this fails before any
                // request reaches the host.
                throw new ExtendedIllegalStateException(3);
            }
            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                // Record numbers start at 1; zero and negative values are rejected here rather
                // than sent to the host.
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }
            // Position the cursor and delete the current record.
            positionCursor(recordNumber);
            // deleteCurrentRecord acts on whatever record the cursor sits on, so it must follow
            // positionCursor. Reversing the two would delete the previously positioned record.
            deleteCurrentRecord();
        }

        /// <summary>
        /// This method opens the file based on the specified parameters.  Open()
        /// causes the system to allocate resources needed for file processing and
        /// to position the cursor before the first record in the file.
        /// </summary>
        /// <param name="openType"> The type of processing to be performed on the file.
        /// The possible values are: READ_ONLY READ_WRITE WRITE_ONLY </param>
        /// <param name="blockingFactor"> The blocking factor to be used when performing
        /// record I/O. </param>
        /// <param name="commitLockLevel"> The lock level to be used when opening the file.
        /// The possible values are: ALL_COMMIT_LOCK_LEVEL CHANGE_COMMIT_LOCK_LEVEL CURSOR_STABILITY_COMMIT_LOCK_LEVEL NO_COMMIT_LOCK_LEVEL READ_COMMITTED_CURSOR_STABILITY_COMMIT_LOCK_LEVEL </param>
        /// <exception cref="ExtendedIllegalArgumentException">  If one or more of the
        /// input parameters is not valid. </exception>
        /// <exception cref="ExtendedIllegalStateException">  If the record format has
        /// not been set. </exception>
        /// <exception cref="AS400Exception">  If the AS400 system returns an error
        /// message </exception>
        /// <exception cref="AS400SecurityException"> If a security or authority error
        /// occurs. </exception>
        /// <exception cref="ConnectionDroppedException">  If the connection is dropped
        /// unexpectedly. </exception>
        /// <exception cref="ErrorCompletingRequestException">  If an error occurs
        /// while the request is being completed. </exception>
        /// <exception cref="InterruptedException"> If this thread is interrupted. </exception>
        /// <exception cref="IOException"> If an error occurs while communicating with the
        /// server. </exception>
        /// <exception cref="ObjectDoesNotExistException">  If the host file attribute
        /// is not valid. </exception>
        /// <exception cref="RequestNotSupportedException"> If an error occurs while the
        /// request is being processed by the server. </exception>
        public override void open(int openType, int blockingFactor, int commitLockLevel)
        {
            // Check to see if the record format has been set.
            if (pRecordFormat_ == null)
            {
                // Requests are built from pRecordFormat_, so the format must be set before the
                // file can be opened.
                throw new ExtendedIllegalStateException("recordFormat", 4);
            }

            // Check to see if the arguments are valid.
            if (openType != 0 && openType != 1 &&
             openType != 2)
            {
                // Only 0, 1 and 2 are accepted. Reads elsewhere in this class treat 0 as the
                // read-only case and anything else as a writable open.
                throw new ExtendedIllegalArgumentException("openType", 2);
            }

            // Zero is a legal blocking factor; only negative values are refused.
            if (blockingFactor < 0)
            {
                throw new ExtendedIllegalArgumentException("blockingFactor", 2);
            }

            // Five lock levels are accepted, numbered 0 through 4.
            if (commitLockLevel < 0 || commitLockLevel > 4)
            {
                throw new ExtendedIllegalArgumentException("commitLockLevel", 2);
            }

            //Call the protected open method.
            openFile(openType, blockingFactor, commitLockLevel, "seq");

        }

        /// <summary>
        /// This method positions the file cursor before the record identified by the
        /// specified record number.
        /// </summary>
        /// <param name="recordNumber"> Relative number of the record which is to be the
        /// the successor of the current position starting with 1 for the first
        /// record. </param>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value of the record number is less
        /// than one.</exception>
        public void positionCursor(int recordNumber)
        {
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }

            // With caching on, the cache is tried first. A false return from setPosition means the
            // record is not held, and the host cursor is moved instead.
            if (cacheRecords_)
            {
                if (cache_.setPosition(recordNumber) == false)
                {
                    // On a cache hit no request is sent, so the host cursor is moved only on a
                    // miss.
                    positionCursorInFile(recordNumber);
                }
            }
            else
            {
                positionCursorInFile(recordNumber);
            }

        }


        /// <summary>
        /// This method positions the file cursor in front of the record identified
        /// by the specified record number.  The state of the cursor is the same as
        /// if readNext() were called, and the record in front of the cursor will be
        /// the first record returned by readNext() after this method is called.
        /// <b>Note:</b> If the record number is the record number of the last record
        /// in the file, then the cursor will be positioned at the end of the file.
        /// A subsequent call to readNext() or readPrevious() will generate an
        /// exception.
        /// </summary>
        /// <param name="recordNumber"> The record number of the record which will be the
        /// after the current position starting with 1 for the first record. </param>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value the record number is
        /// less than one.</exception>
        public void positionCursorAfter(int recordNumber)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }
            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }

            // Placing the cursor before recordNumber and then stepping once leaves it just after
            // that record. Both steps are needed, in this order.
            positionCursor(recordNumber);

            // If recordNumber is the last record, this step leaves the cursor at end of file.
            positionCursorToNext();

        }

        /// <summary>
        /// This method positions the file cursor in back of the record identified by
        /// the specified record number.  The state of the cursor is the same as if
        /// readPrevious() were called, and the record in back of the cursor will be
        /// the first record returned by readPrevious() after this method is called.
        /// <b>Note:</b> If the record number is the record number of the record in
        /// the file, then the cursor will be positioned at the beginning of the file.
        /// A subsequent call to readNext() or readPrevious() will generate an
        /// exception.
        /// </summary>
        /// <param name="recordNumber"> The record relative number of the record which will
        ///  be before the current position.</param>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value of the
        /// recordNumber parameter is less than one.</exception>
        /// 
        public void positionCursorBefore(int recordNumber)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }
            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }
            // Retrieve the record from cache if we are caching records.
            if (cacheRecords_)
            {
                // A hit alone is not enough to go backwards in memory; an earlier cached entry is
                // also needed.
                if (cache_.setPosition(recordNumber) == true)
                {
                    // We need to position the cursor only if the cache doesn't already
                    // start at the record we need.  See the previous conditional for the
                    // other side of the test.
                    if (!cache_.isBeginningOfCache())
                    {
                        // Both flags are tested so that nothing is logged unless tracing and the
                        // information category are on.
                        if (Trace.isTraceOn() && Trace.isTraceInformationOn())
                        {
                            Trace.log(Trace.INFORMATION, "Retrieving from cache.");
                        }
                        // We can still move backwards within the cache, so get
                        // the record.  Note: We can do this because we know we're
                        // not at the beginning of the cache (i.e. before the last
                        // accessed record using setPosition()).
                        cache_.setPositionPrevious();
                    }
                    else
                    {
                        // The record is cached, but nothing before it is. The host cursor is set
                        // on the record and then stepped back one.
                        positionCursorInFile(recordNumber);
                        positionCursorToPrevious();
                    }
                }
                else
                {
                    // Cache miss: the same two host steps as the non-caching path.
                    positionCursorInFile(recordNumber);
                    positionCursorToPrevious();
                }
            }
            else
            {
                // If we aren't caching then just do the processing in the file.
                positionCursorInFile(recordNumber);
                // The cursor ends up behind recordNumber, so the next readPrevious returns the
                // record before it.
                positionCursorToPrevious();
            }

        }


        /// <summary>
        /// This method positions the cursor in the file and returns the record.
        /// </summary>
        private Record positionCursorInFile(int recordNumber)
        {
            DDMDataStream request;
            // Read-only opens pass 0 in the fifth argument and all other opens pass 3. The rest of
            // the request is the same.
            if (openType_ == 0)
                request = DDMRequestDataStream.getRequestS38GETD(dclName_, pRecordFormat_, 8, 0, 0, recordNumber, system_);
            else // will be READ_WRITE or WRITE_ONLY in this file class 
                request = DDMRequestDataStream.getRequestS38GETD(dclName_, pRecordFormat_, 8, 3, 0, recordNumber, system_);
            // Each request takes a new correlation id from the server object before replies are
            // read into replys_.
            sendRequestAndReceiveReplies(request, server_.newCorrelationId());
            request = null;

            // Parse the reply data stream.
            int rc = replys_[0].getCodePoint();
            // Only 0xD405 counts as a data reply. A 0xD402 followed by more replies is reported
            // from the second reply; any other code is reported from the first.
            if ((rc == 0xD402) && (replys_.GetSize() > 1))
                handleErrorReply(replys_, 1);
            else if (rc != 0xD405)
                handleErrorReply(replys_, 0);

            // Parse the read data reply.
            CArray<Record> records = new CArray<Record>();
            // processReadReply fills records from replys_, and only the first entry is returned.
            processReadReply(replys_, records);
            // This assumes the reply held at least one record.
            return records[0];
        }

        /// <summary>
        /// This method reads the specified record and returns that record.
        /// </summary>
        /// <param name="recordNumber"> The record number of the record to retrieve
        /// starting with 1 for the first record. </param>
        /// <returns>The file's record.</returns>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value the
        /// record number is less than one.</exception>
        public Record read(int recordNumber)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }
            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }

            //Retrieve the record from cache if we are caching records.
            if (cacheRecords_)
            {
                // A null return means a cache miss.
                Record record = cache_.getRecord(recordNumber);
                if (record == null)
                {
                    //If we didn't hit in the cache then try looking in the file.
                    try
                    {
                        // Order matters: fetch from the host, refresh the cache, add the fetched
                        // record, then move the cache position to its first entry. Later cache
                        // positioning then starts from this record.
                        record = positionCursorInFile(recordNumber);
                        refreshCache(null, 0, false, false);
                        cache_.add(record, false);
                        cache_.setPositionFirst();
                    }
                    catch (AS400Exception e)
                    {
                        //Eat exceptions for end and top of file.
                        CString msgID = e.getAS400Message().getID();
                        // Only these two host message IDs turn into a null return. Every other
                        // host message is rethrown unchanged.
                        if (msgID.Equals("CPF5001") || msgID.Equals("CPF5006"))
                        {
                            return null;
                        }
                        else
                        {
                            //But, if it's not one of those, then send the exception back up.
                            throw e;
                        }
                    }
                }
                else
                {
                    //The record was found in the cache.
                    if (Trace.isTraceOn() && Trace.isTraceInformationOn())
                    {
                        Trace.log(Trace.INFORMATION, "Retrieving from cache.");
                    }
                }

                // Reached for a cache hit and for a successful host fetch alike.
                return record;
            }
            else
            {
                //If we aren't caching then process in the file.
                DDMDataStream request;
                // This is the same request positionCursorInFile builds, written inline for the
                // non-caching read.
                if (openType_ == 0)
                    request = DDMRequestDataStream.getRequestS38GETD(dclName_, pRecordFormat_, 8, 0, 0, recordNumber, system_);
                else // will be READ_WRITE or WRITE_ONLY in this file class 
                    request = DDMRequestDataStream.getRequestS38GETD(dclName_, pRecordFormat_, 8, 3, 0, recordNumber, system_);
                sendRequestAndReceiveReplies(request, server_.newCorrelationId());
                request = null;
                int rc = replys_[0].getCodePoint();
                if ((rc == 0xD402) && (replys_.GetSize() > 1))
                    handleErrorReply(replys_, 1);
                else if (rc != 0xD405)
                    handleErrorReply(replys_, 0);
                CArray<Record> records = new CArray<Record>();
                // As in positionCursorInFile, only the first parsed record is returned.
                processReadReply(replys_, records);
                return records[0];
            }
        }

        /// <summary>
        /// This method reads the record after the specified record and returns that
        /// record.
        /// </summary>
        /// <param name="recordNumber"> Record number of the record before the record to
        /// retrieve, starting with 1 for the first record. </param>
        /// <returns>The file's record.</returns>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value of the
        /// recordNumber parameter is less than one.</exception>
        public Record readAfter(int recordNumber)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }
            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }

            //Retrieve the record from cache if we are caching records.
            if (cacheRecords_)
            {
                // A hit lets the next record come from memory only if the cache holds something
                // after it.
                if (cache_.setPosition(recordNumber) == true)
                {
                    //We need to position the cursor only if the cache doesn't already
                    //end at the record we need.  See the previous conditional for the 
                    //other side of the test.
                    if (!cache_.isEndOfCache())
                    {
                        if (Trace.isTraceOn() && Trace.isTraceInformationOn())
                        {
                            Trace.log(Trace.INFORMATION, "Retrieving from cache.");
                        }
                        //We can still move forwards within the cache, so get
                        //the record.  Note:  We can do this because we know we're
                        //not at the end of the cache (i.e. after the last element of 
                        //the cache).
                        return cache_.getNext();
                    }
                    else
                    {
                        //We got the record requested, but not within the cache.
                        positionCursorInFile(recordNumber);
                        // Cache ends at this record: set the host cursor on it and read the
                        // following record from the host.
                        return readNext();
                    }

                }
                else
                {
                    //Clear the cache since we appear to be moving around,
                    cache_.setIsEmpty();
                    // The cache was just emptied, so the following record comes from the host.
                    positionCursorInFile(recordNumber);
                    return readNext();

                }
            }
            else
            {
                //If we aren't caching then do the file processing.
                positionCursorInFile(recordNumber);
                // Set the cursor on recordNumber, then return the record after it.
                return readNext();
            }
        }


        /// <summary>
        /// This method returns all records in the file as an array of records.  The
        /// file must be closed before readAll() is called.  A FileAttributeMismatch
        /// Exception is thrown if the file has a record format which is different from
        /// that used when 'this' object is created.  <b>Note:</b> Open() must not
        /// be called prior to calling readAll(), otherwise an exception is thrown.
        /// </summary>
        /// <param name="recordsArray"></param>
        /// <exception cref="ExtendedIllegalStateException"> If the file is already open or the
        /// record format is not set.</exception>
        public override void readAll(CArray<Record> recordsArray)
        {
            // Check to see if file has been opened.
            if (isOpen_)
            {
                // readAll opens and reads the file on its own. It refuses to run while this object
                // already holds the file open.
                throw new ExtendedIllegalStateException(2);
            }

            // Check to see if the record format has been set.
            if (pRecordFormat_ == null)
            {
                throw new ExtendedIllegalStateException("recordFormat", 4);
            }

            // Read all the records from the file.
            readAllRecords("seq", recordsArray);
        }

        /// <summary>
        /// This method reads the record before the specified record and returns that
        /// record.
        /// </summary>
        /// <param name="recordNumber"> Record number of the record after the record to
        /// retrieve, starting with 1 for the first record. </param>
        /// <returns>The file's record.</returns>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value of the
        /// record number is less than one.</exception>
        public Record readBefore(int recordNumber)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }
            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }
            //Retrieve the record from cache if we are caching records.
            if (cacheRecords_)
            {
                // Mirror of readAfter: a hit is used in memory only if an earlier cached entry
                // exists.
                if (cache_.setPosition(recordNumber) == true)
                {
                    //We need to position the cursor only if the cache doesn't already
                    //start at the record we need.  See the previous conditional for the 
                    //other side of the test.
                    if (!cache_.isBeginningOfCache())
                    {
                        // Trace output is written only when both the global switch and the
                        // information category are on.
                        if (Trace.isTraceOn() && Trace.isTraceInformationOn())
                        {
                            Trace.log(Trace.INFORMATION, "Retrieving from cache.");
                        }
                        //We can still move backwards within the cache, so get
                        //the record.  Note:  We can do this because we know we're
                        //not at the beginning of the cache (i.e. before the last
                        //accessed record using setPosition()). 
                        return cache_.getPrevious();
                    }
                    else
                    {
                        // Cache starts at this record: set the host cursor on it and read the
                        // preceding record from the host.
                        positionCursorInFile(recordNumber);
                        return readPrevious();
                    }
                }
                else
                {
                    //Clear the cache since we appear to be moving around,
                    cache_.setIsEmpty();
                    // The cache was just emptied, so the preceding record comes from the host.
                    positionCursorInFile(recordNumber);
                    return readPrevious();
                }
            }
            //If we aren't caching then do the file processing.
            positionCursorInFile(recordNumber);
            // Reached only when caching is off; every caching branch above has already returned.
            return readPrevious();
        }

        /// <summary>
        /// This method updates the current record.  The file must be positioned on
        /// the current record. The file must be operating with update mode on/
        /// i.e. open with open type READ_WRITE.
        /// </summary>
        /// <param name="recordNumber"> Record number of the record to update, starting
        ///  with 1 for the first record.</param>
        /// <param name="record"> The record to update. </param>
        /// <exception cref="ExtendedIllegalStateException"> If the file is not open.</exception>
        /// <exception cref="ExtendedIllegalArgumentException"> If the value for the record number
        /// is less than one.</exception>

        public void update(int recordNumber, Record record)
        {
            // Check to see if file is open.
            if (!isOpen_)
            {
                throw new ExtendedIllegalStateException(3);
            }

            // Check to see if first parameter is correct.
            if (recordNumber < 1)
            {
                throw new ExtendedIllegalArgumentException("recordNumber", 2);
            }

            // base.update writes the current record, so the cursor must be placed on recordNumber
            // first.
            positionCursor(recordNumber);
            // The record is written at whatever position positionCursor left.
            base.update(record);
        }
    }
}
