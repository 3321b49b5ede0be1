using System;
using ixrinia.Utilities;

namespace as400recio
{
    /*
     Class Record

     Description
     -----------

         A Record represents a data structure which is defined to be a RecordFormat.
         It contains a CObject per FieldDescription as defined in the RecordFormat.

     See Also
     --------
     RecordFormat
     FieldDescription
     com.ibm.as400.data.AS400DataType
     */
    public class Record : IDisposable
    {
        /*
         * The default constructor.
         */
        public Record()
        // @superConstruct begin
        // @superConstruct end
        {
            // A record built this way has no format, so the field arrays stay empty and the field
            // accessors that index them fail on any index until setRecordFormat is called.
            hasDependentFields_ = false;
            name_ = new CString("");
            recordLength_ = 0;
            recordNumber_ = 1;
            pRecordFormat_ = null;
            // The buffer is empty until a format is applied, so getContents returns zero bytes for
            // a record with no format.
            as400Data_.SetSize(0);
            // @construct begin
            // @construct end
        }

        /// <summary>
        /// The copy constructor and CopyFrom copy nothing; a record made through them keeps only
        /// the field initializers' empty state.
        /// </summary>
        private Record(Record r)
        // @superConstruct begin
        // @superConstruct end
        {
            // @copyConstruct begin
            // @copyConstruct end
        }

        private Record CopyFrom(Record r)
        {
            // @copyFrom begin
            // @copyFrom end

            return this;
        }

        /*
         * The contructor.
         * @param pRecordFormat The format of the record.
         * @param recordName The record name.
         * @exception ExtendedIllegalArgumentException If a value is
         * not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public Record(
            RecordFormat pRecordFormat,
            CString recordName = null)
        // @superConstruct begin
        // @superConstruct end
        {
            // These resets run before initializeRecord, which validates the format and then
            // recomputes the length, offsets and flags from it.
            hasDependentFields_ = false;
            recordLength_ = 0;
            recordNumber_ = 1;
            pRecordFormat_ = null;
            // @construct begin
            if (recordName != null)
                name_ = recordName;
            else
                name_ = new CString();
            // @construct end

            initializeRecord(pRecordFormat);
        }

        /*
         * The contructor.
         * @param pRecordFormat The format of the record.
         * @param contents The AS/400 data for the record.
         * @param offset The offset in the contents where this record
         * begins.
         * @param recordName The record name.
         * @exception ExtendedIllegalArgumentException If a value is
         * not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public Record(
            RecordFormat pRecordFormat,
            CByteArray contents,
            int offset,
            CString recordName)
        // @superConstruct begin
        // @superConstruct end
        {
            hasDependentFields_ = false;
            recordLength_ = 0;
            recordNumber_ = 1;
            pRecordFormat_ = null;
            // @construct begin
            if (pRecordFormat == null)
            {
                // The format is checked before contents, so a null format is reported even when
                // contents is also unusable.
                throw new NullPointerException("recordFormat");
            }

            if (pRecordFormat.getNumberOfFields() == 0)
            {
                throw new ExtendedIllegalArgumentException("recordFormat", 2);
            }

            // Contents is dereferenced here without a null check, so a null buffer fails with a
            // runtime null error rather than an argument exception.
            if (contents.GetSize() == 0)
            {
                throw new ExtendedIllegalArgumentException("contents", 1);
            }

            if (offset < 0)
            {
                throw new ExtendedIllegalArgumentException("offset", 4);
            }

            pRecordFormat_ = pRecordFormat;
            CArray<FieldDescription> fieldDescriptions = pRecordFormat_.getFieldDescriptions();
            hasDependentFields_ = pRecordFormat_.getHasDependentFields();
            int numberOfFields = fieldDescriptions.GetSize();

            // All per-field arrays are sized to the field count; getField, setField and the dirty
            // flags index them in parallel by field index.
            fields_.SetSize(numberOfFields);
            returnFields_.SetSize(numberOfFields);
            fieldOffsets_.SetSize(numberOfFields);
            isConvertedToCpp_.SetSize(numberOfFields);
            isConvertedToAS400_.SetSize(numberOfFields);
            // Every entry in the null map starts false; only setField with a null value sets one
            // to true, and nothing here clears it again.
            nullFieldMap_.SetSize(fields_.GetSize());

            /*
             * If we do not have any dependent fields, then we must
             * calculate the length once for this record layout and
             * can immediately lay the data into the AS400 byte[].
             */

            name_ = recordName;
            // Offsets are cumulative; a variable-length field's offset points at its 2-byte length
            // prefix, not at its data. For example, a 10-byte text field followed by a variable
            // field of 20 bytes gives offsets 0 and 10, and the record length is 10 + 2 + 20 = 32.
            int lengthTracker = 0;
            recordLength_ = 0;

            for (int i = 0; i < fields_.GetSize(); i++)
            {
                FieldDescription pfd = fieldDescriptions[i];
                fieldOffsets_[i] = lengthTracker;

                VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
                if ((pvlfd != null) && pvlfd.isVariableLength())
                {
                    // The prefix is counted on top of the declared byte length, so a variable
                    // field always reserves its full maximum size in the buffer.
                    lengthTracker += 2; // add in 2 bytes for the unsigned short
                    recordLength_ += 2;
                }

                int fieldLength = pfd.getDataType().getByteLength();
                lengthTracker += fieldLength;

                recordLength_ += fieldLength;
                if (!hasDependentFields_)
                {
                    // With no dependent fields the host bytes are copied straight in below, so
                    // each field's AS/400 form is current from the start; with dependent fields
                    // the flag stays at its initial value here and setContents sets it.
                    isConvertedToAS400_[i] = true;
                }
                // Values are decoded lazily by getField on first access.
                isConvertedToCpp_[i] = false;
            }

            // The buffer size is fixed by the format, not by the length of contents; bytes past
            // recordLength_ are ignored.
            as400Data_.SetSize(recordLength_);
            if (!hasDependentFields_)
            {
                try
                {
                    // A copy that runs past the end of contents lands in the catch below, which
                    // clears the dirty flags before rethrowing.
                    _System.arraycopy(contents, offset, as400Data_, 0, as400Data_.GetSize());
                }
                catch (Exception)
                {
                    // Reset all the dirty flags.
                    for (int i = isConvertedToAS400_.GetSize(), j = 0; j < i; j++)
                    {
                        isConvertedToAS400_[j] = false;
                    }

                    // The original exception is replaced by a generic one whose message only names
                    // the failure.
                    throw new Exception("ArrayIndexOutOfBoundsException");
                }
            }
            else
            {
                // Dependent layouts can only be sized by decoding field by field, because the
                // lengths and offsets come from earlier field values.
                setContents(contents, offset);
            }

            // @construct end
        }

        //*************************************************************
        //       Unless advertised, methods below this separator are not part of
        //       the COM25 public interface and are provided for internal use only.
        //*************************************************************

        public virtual void Dispose()
        {
            // @dispose begin
            // @dispose end
        }

        /*
         * Returns the contents of this record.
         * @return The AS/400 record data.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public CByteArray getContents()
        // @getContentsNoParms begin
        // @getContentsNoParms end
        {
            // A dependent layout is re-encoded from the decoded field values on every call;
            // otherwise the stored host bytes are returned as they are.
            if (hasDependentFields_)
            {
                int bufferSize = 0;

                CArray<FieldDescription> fieldDescriptions = pRecordFormat_.getFieldDescriptions();

                // The shared toBytes buffer is returned directly, so the next call overwrites what
                // a previous caller received.
                toBytes.SetSize(recordLength_);

                int tempLength = 0;
                for (int i = 0; i < fields_.GetSize(); i++)
                {
                    FieldDescription pfd = fieldDescriptions[i];

                    VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
                    if ((pvlfd != null) && pvlfd.isVariableLength())
                    {
                        // tempLength is not reset for a hex or text field whose cast yields null,
                        // so it keeps the length from an earlier field.
                        if (fields_[i] == null)
                        {
                            tempLength = 0;
                        }
                        else if (pfd as HexFieldDescription != null)
                        {
                            var tempObj = (CByteArray)fields_[i];
                            if (tempObj != null)
                                tempLength = tempObj.GetSize();
                        }
                        else
                        {
                            CString tempObj = (CString)fields_[i];
                            if (tempObj != null)
                                tempLength = tempObj.GetLength();
                        }


                        // The prefix holds the data length in bytes for hex fields and in
                        // characters for text fields.
                        BinaryConverter.unsignedShortToByteArray(tempLength, toBytes, bufferSize);
                        bufferSize += 2;
                    }

                    // Get the data type, as sized for this record by setContents.
                    AS400DataType dataType = dataTypes_[i] ?? pfd.getDataType();

                    if (fields_[i] != null)
                    {
                        // The offset advances by the count toBytes returns, so the layout follows
                        // each data type's actual byte length.
                        bufferSize += dataType.toBytes(fields_[i], toBytes, bufferSize);
                    }
                    else
                    {
                        // A field that was never set is written as its type's default so the
                        // record keeps a fixed width.
                        bufferSize += dataType.toBytes(dataType.getDefaultValue(), toBytes, bufferSize);

                    }
                }

                return toBytes;
            }
            else
            {
                return as400Data_;
            }
        }

        /*
         * Writes the contents of this record to a stream.
         * @param out The stream to write the contents to.
         */
        public void getContents(OutputStream @out)
        {
            // A length of -1 is passed through to the stream's write unchanged; how it is treated
            // depends on OutputStream.write.
            @out.write(this.getContents(), 0, -1);
        }

        /*
         * Returns the value that is in the specified field.
         * @param index The index of the field. Fields are numbered starting with 0.
         * @return The field value.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public CObject getField(int index)
        {
            // The upper bound is Size - 1, so an empty field array rejects every index.
            if ((index < 0) || (index > fields_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            // Once a field is decoded or set, the cached object is returned and later buffer
            // changes are not re-read until setContents resets the flag.
            if (isConvertedToCpp_[index])
            {
                return fields_[index];
            }

            FieldDescription pfd = pRecordFormat_.getFieldDescriptions()[index];
            AS400DataType dt = pfd.getDataType();
            int fieldOffset = fieldOffsets_[index];

            VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
            if (pvlfd != null)
            {
                if (pvlfd.isVariableLength())
                {
                    // The 2-byte unsigned prefix gives the actual data length, 0 to 65535. It is
                    // not checked against the field's declared size, so a larger value reads past
                    // the field's data.
                    int actualLength = BinaryConverter.byteArrayToUnsignedShort(as400Data_, fieldOffset);
                    fieldOffset += 2;

                    /*
                    * If we see variable length field descriptions, then use this variable actualLength
                    * as the length of the data.
                    */
                    if ((pfd as HexFieldDescription) != null)
                    {
                        // Seeing as how hex is a byte array, we can assume that
                        // dt is also an as400bytearray.
                        CByteArray bytes = new CByteArray();
                        // Only the actualLength bytes are kept, so the returned array can be
                        // shorter than the declared field size.
                        bytes.SetSize(actualLength);

                        _System.arraycopy(as400Data_, fieldOffset, bytes, 0, actualLength);

                        fields_[index] = bytes;
                    }
                    else
                    {
                        //with dm pda and apps..
                        CString pvalue = new CString(Converter.getConverter(((AS400Text)dt).getCcsid()).byteArrayToString(as400Data_, fieldOffset, actualLength, false));

                        fields_[index] = pvalue;
                    }
                }
                else
                {
                    if (fields_[index] == null)
                    {
                        // toObject fills the existing object by reference, so a placeholder must
                        // exist before conversion.
                        fields_[index] = dt.getNewDefaultValue();
                    }
                    dt.toObject(ref fields_[index], as400Data_, fieldOffset, false);
                }
            }
            else
            {
                if (fields_[index] == null)
                {
                    fields_[index] = dt.getNewDefaultValue();
                }
                dt.toObject(ref fields_[index], as400Data_, fieldOffset, false);
            }

            // The flag marks the cached value as authoritative for later reads.
            isConvertedToCpp_[index] = true;
            return fields_[index];
        }

        /*
         * Returns the value that is in the specified field.
         * @param index The index of the field. Fields are numbered starting
         * with 0.
         * @return The field value.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is
         * not valid.
         */
        public CObject getField(
            int index,
            bool bflag)
        {
            // This overload matches getField(int) except that bflag is passed to the text and type
            // converters instead of false.
            if ((index < 0) || (index > fields_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            if (isConvertedToCpp_[index])
            {
                return fields_[index];
            }

            FieldDescription pfd = pRecordFormat_.getFieldDescriptions()[index];
            AS400DataType dt = pfd.getDataType();
            int fieldOffset = fieldOffsets_[index];

            VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
            if (pvlfd != null)
            {
                if (pvlfd.isVariableLength())
                {
                    int actualLength = BinaryConverter.byteArrayToUnsignedShort(as400Data_, fieldOffset);
                    fieldOffset += 2;

                    /*
                    * If we see variable length field descriptions, then use this variable actualLength
                    * as the length of the data.
                    */
                    if ((pfd as HexFieldDescription) != null)
                    {
                        // Seeing as how hex is a byte array, we can assume that
                        // dt is also an as400bytearray.
                        CByteArray bytes = new CByteArray();
                        bytes.SetSize(actualLength);

                        _System.arraycopy(as400Data_, fieldOffset, bytes, 0, actualLength);

                        fields_[index] = bytes;
                    }
                    else
                    {
                        //with dm pda and apps..
                        CString pvalue = new CString(Converter.getConverter(((AS400Text)dt).getCcsid()).byteArrayToString(as400Data_, fieldOffset, actualLength, bflag));

                        fields_[index] = pvalue;
                    }
                }
                else
                {
                    if (fields_[index] == null)
                    {
                        fields_[index] = dt.getNewDefaultValue();
                    }
                    dt.toObject(ref fields_[index], as400Data_, fieldOffset, bflag);
                }
            }
            else
            {
                if (fields_[index] == null)
                {
                    fields_[index] = dt.getNewDefaultValue();
                }
                dt.toObject(ref fields_[index], as400Data_, fieldOffset, bflag);
            }

            isConvertedToCpp_[index] = true;
            return fields_[index];
        }

        /*
         * Returns the value that is in the specified field.
         *
         * @param name The name of the field.
         * @return The field value.
         * @exception ExtendedIllegalArgumentException If a value is
         * not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public CObject getField(string name)
        // @getFieldS begin
        // @getFieldS end
        {
            // The name is wrapped in a CString and resolved through the format's name map, which
            // uses the name exactly as given.
            return getField(new CString(name));
        }

        /*
         * Returns the value that is in the specified field.
         *
         * @param name The name of the field.
         * @return The field value.
         * @exception ExtendedIllegalArgumentException If a value is
         * not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public CObject getField(CString name)
        // @getField begin
        // @primitive begin
        // @original getField constraints may throw java.lang.ClassCastException
        // @getField end
        {
            // Only the name-based lookup checks for a missing format; the index overloads rely on
            // the field arrays being sized.
            if (pRecordFormat_ == null)
                throw new ExtendedIllegalStateException("recordFormat", 4);
            return this.getField(pRecordFormat_.getIndexOfFieldName(name));
        }

        /*
         * Returns the values that are in each field.
         * @return The field values.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public CArray<CObject> getFields()
        // @getFields begin
        // @getFields end
        {
            // Every field is decoded, so this forces conversion of the whole record.
            for (int i = 0; i < fields_.GetSize(); i++)
            {
                returnFields_[i] = this.getField(i);
            }

            // The same array instance is returned on every call and is refilled each time.
            return returnFields_;
        }

        /*
         * Returns the current values that are in each key field.
         * @return The key field values.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public CArray<CObject> getKeyFields()
        // @getKeyFields begin
        // @getKeyFields end
        {
            // The key field values are looked up by name, in the order the key fields were added
            // to the format.
            int numberOfKeyFields = pRecordFormat_.getNumberOfKeyFields();
            keyFields.SetSize(numberOfKeyFields);

            CArray<CString> keyFieldNames = pRecordFormat_.getKeyFieldNames();
            for (int i = 0; i < numberOfKeyFields; i++)
            {
                keyFields[i] = this.getField(keyFieldNames[i]);
            }

            return keyFields;
        }

        /*
         * Returns the number of fields in this record.
         * @return The number of fields.
         */
        public int getNumberOfFields()
        // @getNumberOfFields begin
        // @getNumberOfFields end
        {
            return fields_.GetSize();
        }

        /*
         * Returns the number of key fields in this record.
         * @return The number of key fields.
         */
        public int getNumberOfKeyFields()
        // @getNumberOfKeyFields begin
        // @getNumberOfKeyFields end
        {
            // Throws if no format has been assigned.
            return pRecordFormat_.getNumberOfKeyFields();
        }

        /*
         * Returns the format of this record.
         * @return The record format.
         */
        public RecordFormat getRecordFormat()
        // @getRecordFormat begin
        // @getRecordFormat end
        {
            return pRecordFormat_;
        }

        /*
         * Returns the length of this record.
         * @return The record length.
         */
        public int getRecordLength()
        // @getRecordLength begin
        // @getRecordLength end
        {
            return recordLength_;
        }

        /*
         * Returns the name of this record.
         * @return The name used to identify this record.
         */
        public CString getRecordName()
        {
            // A copy is returned, so changing the result does not rename the record.
            return new CString(name_);
        }

        /*
         * Returns the number of this record.
         * @return The number used to identify this record.
         */
        public int getRecordNumber()
        // @getRecordNumber begin
        // @getRecordNumber end
        {
            return recordNumber_;
        }

        private void initializeRecord(
            RecordFormat pRecordFormat)
        {
            // @init begin
            if (pRecordFormat == null)
            {
                // Validation happens before any state changes, so a rejected format leaves the
                // record as it was.
                throw new NullPointerException("recordFormat");
            }

            if (pRecordFormat.getNumberOfFields() == 0)
            {
                throw new ExtendedIllegalArgumentException("recordFormat", 2);
            }

            pRecordFormat_ = pRecordFormat;
            CArray<FieldDescription> fieldDescriptions = pRecordFormat_.getFieldDescriptions();
            hasDependentFields_ = pRecordFormat_.getHasDependentFields();
            int numberOfFields = fieldDescriptions.GetSize();

            fields_.SetSize(numberOfFields);
            returnFields_.SetSize(numberOfFields);
            fieldOffsets_.SetSize(numberOfFields);
            isConvertedToCpp_.SetSize(numberOfFields);
            isConvertedToAS400_.SetSize(numberOfFields);
            nullFieldMap_.SetSize(numberOfFields);
            dataTypes_.RemoveAll();
            dataTypes_.SetSize(numberOfFields);

            /*
            * If we do not have any dependent fields, then we must calculate the length
            * once for this record layout and can immediately lay the data into the AS400 byte[].
            */

            // Possibilities for field length
            CByteArray fieldLength = new CByteArray();
            fieldLength.SetSize(2);

            int addedLength = 0;
            int length = 0;

            ByteArrayOutputStream baos = new ByteArrayOutputStream();
            recordLength_ = 0;

            for (int i = 0; i < fields_.GetSize(); i++)
            {
                FieldDescription pfd = fieldDescriptions[i];

                // Set default value here if DEFDTA constraint was set.
                CObject defaultValue = pfd.getDFT();
                // The offset is saved before adding the length prefix, so for a variable field it
                // points at the prefix.
                fieldOffsets_[i] = addedLength; // save the offset that we are at.
                if (defaultValue == null)
                {
                    fields_[i] = pfd.getDataType().getNewDefaultValue();
                }
                else
                {
                    // The DFT object itself is stored rather than a copy, so a later in-place
                    // conversion on this field changes the shared default.
                    fields_[i] = defaultValue;
                }

                VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
                if ((pvlfd != null) && pvlfd.isVariableLength())
                {
                    if (defaultValue == null)
                    {
                        // A variable field without a DFT value starts with a prefix of 0, an empty
                        // value.
                        length = 0;
                    }
                    else if ((pfd as HexFieldDescription) != null)
                    {
                        var temp = (CByteArray)defaultValue;
                        if (temp != null)
                        {
                            // length is not reset for a hex or text field whose cast yields null,
                            // so it keeps the previous field's value.
                            length = temp.GetSize();
                        }
                    }
                    else
                    {
                        CString temp = (CString)defaultValue;
                        if (temp != null)
                        {
                            length = temp.GetLength();
                        }
                    } // end of else

                    BinaryConverter.unsignedShortToByteArray(length, fieldLength, 0);
                    baos.write(fieldLength, 0, 2);

                    addedLength += 2; //account for the extra 2 bytes in lang
                    recordLength_ += 2;
                }

                AS400DataType dt = pfd.getDataType();
                CByteArray tempBytes = new CByteArray();
                // The data is padded to the declared byte length even for variable fields, so
                // offsets stay fixed.
                tempBytes.SetSize(dt.getByteLength());

                dt.toBytes(fields_[i], tempBytes, 0);
                baos.write(tempBytes, 0, dt.getByteLength());

                // Both forms are current here: fields_ holds the defaults and the buffer holds
                // their encoding.
                isConvertedToCpp_[i] = true;
                isConvertedToAS400_[i] = true;
                addedLength += pfd.getDataType().getByteLength();
                recordLength_ += pfd.getDataType().getByteLength();
            }

            // The buffer is replaced by the assembled bytes, whose length equals recordLength_.
            baos.toByteArray(as400Data_);

            // @init end
        }

        /*
         * Returns whether a field has a value of null.
         * @param index The index of the field. Fields are
         * numbered starting with 0.
         * @return true if the field has a value of null; false otherwise.
         * @exception ExtendedIllegalArgumentException If a value
         * is not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public bool isNullField(int index)
        // @isNullFieldI begin
        // @isNullFieldI end
        {
            if ((index < 0) || (index > fields_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            // This reports only nulls set through setField; decoding host data never sets the
            // flag.
            return nullFieldMap_[index];
        }

        /*
         * Returns whether a field has a value of null.
         * @param name The name of the field.
         * @return true if the field has a value of null; false otherwise.
         * @exception ExtendedIllegalArgumentException If a value
         * is not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public bool isNullField(CString name)
        // @isNullFieldN begin
        // @isNullFieldN end
        {
            // An unknown name makes getIndexOfFieldName throw an argument exception.
            return nullFieldMap_[pRecordFormat_.getIndexOfFieldName(name)];
        }

        private int readFromStream(InputStream @in, CByteArray buf, int offset, int length)
        {
            bool noMoreRead = false;
            int totalRead = 0;
            int read = 0;

            // Short reads are retried until length bytes arrive or the stream returns -1; a
            // partial count is returned at end of stream.
            while ((totalRead < length) && (noMoreRead == false))
            {
                read = @in.read(buf, offset + totalRead,
                    length - totalRead);
                if (read == -1)
                { // no more data
                    noMoreRead = true;
                }
                else
                {
                    totalRead += read;
                }
            }

            return totalRead;
        }

        /// <summary>
        /// Each nested array element is rendered recursively and followed by one space.
        /// </summary>
        private CString toStringHelper(CObject pCObj)
        {
            StringBuffer buffer = new StringBuffer();


            if (pCObj == null)
            {
                buffer.append("NULL");
            }
            else
            {
                CByteArray pBytes = pCObj as CByteArray;
                if (pBytes != null)
                {
                    // Byte arrays are rendered through CString's byte-array constructor, not as
                    // hexadecimal.
                    buffer.append(new CString(pBytes));
                }
                else
                {
                    CArray<CObject> pArray = pCObj as CArray<CObject>;
                    if (pArray != null)
                    {
                        int numberOf = pArray.GetSize();
                        for (int j = 0; j < numberOf; j++)
                        {
                            buffer.append(toStringHelper(pArray.GetAt(j)));
                        }
                    }
                    else
                    {
                        Object pObject = pCObj as Object;
                        if (null != pObject)
                        {
                            buffer.append(pObject.toString());
                        }
                    }
                }
            }

            buffer.append(" ");

            return buffer.toString();
        }

        /*
         * Sets the contents of this record.
         * @param contents The AS/400 record data.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public void setContents(CByteArray contents)
        // @setContentsA begin
        // @setContentsA end
        {
            this.setContents(contents, 0);
        }

        /*
         * Sets the data format of this record.
         * @param contents The AS/400 record data.
         * @param offset The offset in the contents where this record begins.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public void setContents(CByteArray contents, int offset)
        // @setContents begin
        // @primitive begin
        // @original setContents constraints may throw java.lang.ArrayIndexOutOfBoundsException
        // @setContents end
        {
            if (contents.GetSize() == 0)
            {
                // Contents is dereferenced without a null check, so null fails before this
                // argument check.
                throw new ExtendedIllegalArgumentException("contents", 1);
            }

            if (offset < 0)
            {
                throw new ExtendedIllegalArgumentException("offset", 4);
            }

            // In the dependent path, offset is the running read position into contents and is
            // advanced field by field.
            if (hasDependentFields_)
            {
                AS400DataType dt;
                int numberOfFields = pRecordFormat_.getNumberOfFields();
                CArray<FieldDescription> fieldDescriptions = pRecordFormat_.getFieldDescriptions();

                recordLength_ = 0;
                dataTypes_.SetSize(numberOfFields);

                for (int i = 0; i < numberOfFields; i++)
                {
                    FieldDescription pfd = fieldDescriptions[i]; // new

                    /*
                    * Get the offset
                    */
                    int indexOfDependentValue = pRecordFormat_.getLengthDependency(i);
                    int indexOfOffsetFieldValue = pRecordFormat_.getOffsetDependency(i);

                    dt = pfd.getDataType();
                    // originalOffset is the step to the next field: the declared byte length
                    // unless a length dependency replaces it.
                    int originalOffset = dt.getByteLength(); // length of the dt

                    /*
                    *  Check to see if we are not constrained by an offset of a field.
                    */
                    if (indexOfOffsetFieldValue != -1)
                    {
                        // The field named by the offset dependency must already be decoded to a
                        // Number. Offset dependencies always point to an earlier field, so the
                        // loop order guarantees that.
                        offset = ((Number)fields_[indexOfOffsetFieldValue]).intValue();
                    }

                    VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
                    if (indexOfDependentValue != -1)
                    {
                        AS400DataType tempDataType = null;

                        // The length comes from an earlier decoded numeric field, which sizes this
                        // field's data type for this record.
                        originalOffset = ((Number)fields_[indexOfDependentValue]).intValue();
                        HexFieldDescription p_hfd = pfd as HexFieldDescription;
                        ArrayFieldDescription p_afd = pfd as ArrayFieldDescription;

                        if (p_hfd != null)
                        {
                            tempDataType = new AS400ByteArray(originalOffset);
                        }
                        else if (null != p_afd)
                        {
                            tempDataType = new AS400Array(((AS400Array)dt).getType(), originalOffset);
                        }
                        else
                        {
                            // The cast to AS400Text throws for any other type before the
                            // comparison is made.
                            if ((AS400Text)dt == null)
                                throw new Exception("Could not cast pfd to AS400Text");

                            // The length is the depended-on value, and the new text type is built
                            // with the original field's encoding.
                            tempDataType = new AS400Text(originalOffset, ((AS400Text)dt).getCcsid(), 'A');
                        }

                        // The new data type is kept with this record, not in the shared field
                        // description, so getContents encodes the field at this record's length.
                        dataTypes_[i] = tempDataType;

                        if (fields_[i] == null)
                        {
                            fields_[i] = dt.getNewDefaultValue();
                        }
                        tempDataType.toObject(ref fields_[i], contents, offset, false);

                        recordLength_ += tempDataType.getByteLength();
                    }
                    else if (pvlfd != null)
                    {
                        if (pvlfd.isVariableLength())
                        {
                            // variableOffset is the actual data length read from the 2-byte
                            // prefix.
                            int variableOffset = BinaryConverter.byteArrayToUnsignedShort(contents, offset);
                            offset += 2;

                            recordLength_ += 2;
                            if (pfd as HexFieldDescription != null)
                            {
                                // Seeing as how hex is a byte array, we can assume that
                                // dt is also an as400bytearray.
                                CByteArray bytes = new CByteArray();
                                bytes.SetSize(variableOffset);

                                _System.arraycopy(contents, offset, bytes, 0, variableOffset);

                                fields_[i] = bytes;
                            }
                            else
                            {
                                //with dm pda and apps..
                                CString pvalue = new CString(Converter.getConverter(((AS400Text)dt).getCcsid()).byteArrayToString(contents, offset, variableOffset, false));

                                fields_[i] = pvalue;
                            }
                            // The full declared length is counted, but the position below advances
                            // only by originalOffset and skips the 2-byte prefix already added.
                            recordLength_ += dt.getByteLength();
                        }
                        else
                        {
                            if (fields_[i] == null)
                            {
                                fields_[i] = dt.getNewDefaultValue();
                            }
                            dt.toObject(ref fields_[i], contents, offset, false);

                            recordLength_ += dt.getByteLength();
                        }
                    }
                    else
                    {
                        if (fields_[i] == null)
                        {
                            fields_[i] = dt.getNewDefaultValue();
                        }
                        dt.toObject(ref fields_[i], contents, offset, false);

                        recordLength_ += dt.getByteLength();
                    }

                    // For a variable field, offset has already moved past the 2-byte prefix, so
                    // this step lands at the start of the next field.
                    offset += originalOffset;
                    isConvertedToCpp_[i] = true;
                    // Decoded values are current but the buffer is not; getContents rebuilds the
                    // bytes from fields_ for dependent layouts.
                    isConvertedToAS400_[i] = false;
                }
            }
            else
            {
                // The copy length is the record length, as in the constructor.
                _System.arraycopy(contents, offset, as400Data_, 0, as400Data_.GetSize());
                for (int k = 0; k < isConvertedToCpp_.GetSize(); k++)
                {
                    isConvertedToCpp_[k] = false;
                    isConvertedToAS400_[k] = true;
                }
            }
        }

        /*
         * Sets the contents of this record.
         * @param in The input.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         * @exception ExtendedIOException If an error occurs while reading from the input.
         */
        public void setContents(InputStream @in)
        // @setContents5 begin
        // @setContents5 end
        {
            CByteArray contents = new CByteArray();
            // The read length is the current recordLength_, which a dependent layout may have
            // changed during the last setContents.
            contents.SetSize(recordLength_);

            // Read enough bytes for the input record
            int totalRead = readFromStream(@in,
                contents,
                0,
                recordLength_);
            if (totalRead != recordLength_)
            {
                // No space is inserted between the byte count and "bytes" in the message.
                throw new ExtendedIOException(new CString("Unable to read ")
                    + Integer.toString(recordLength_)
                    + "bytes",
                    25);
            }

            setContents(contents, 0);
        }

        /*
         * Sets the value of a field.
         * @param name The name of the field.
         * @param pValue The value.  If the value type does not exactly match what is expected,
         * some type conversion may take place to satisfy the request.  If null is specified,
         * then the AS/400 data for the field is left unchanged and only the nullField flag is set.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public void setField(
            CString name,
            CObject pValue)
        // @setFieldN begin
        // @primitive begin
        // @original setFieldN constraints may
        // throw java.lang.ClassCastException, ExtendedIllegalArgumentException, ExtendedIllegalStateException
        // @setFieldN end
        {
            // An unknown name makes getIndexOfFieldName throw before anything changes.
            setField(pRecordFormat_.getIndexOfFieldName(name), pValue);
        }

        /*
         * Sets the value of a field.
         * @param index The index of the field. Fields are numbered starting with 0.
         * @param value The value.  If the value type does not exactly match what is expected,
         * some type conversion may take place to satisfy the request. If null is specified,
         * then the AS/400 data for the field is left unchanged and only the nullField flag is set.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public void setField(
            int index,
            CObject pValue)
        // @setField begin
        // @primitive begin
        // @original setField constraints may
        // throw java.lang.ClassCastException, ExtendedIllegalArgumentException, ExtendedIllegalStateException
        // @setField end
        {
            CArray<FieldDescription> fieldDescriptions = pRecordFormat_.getFieldDescriptions();

            // The format's descriptions are fetched before the index check, so a record without a
            // format fails here first.
            if ((index < 0) || (index > fields_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            /*
            * If we have already set this field, then we want to destroy the generic object
            * this field contained before.
            */

            CObject pCurrentField = fields_[index];
            // The first null assignment has no lasting effect, because fields_[index] is
            // reassigned on the next line either way.
            if ((pCurrentField != null) && ((object)pCurrentField != (object)pValue))
            {
                fields_[index] = null;
            }

            fields_[index] = pValue;
            // A non-null value clears a null flag set earlier.
            if (pValue == null)
            {
                nullFieldMap_[index] = true;
            }
            else
            {
                nullFieldMap_[index] = false;
            }

            // The supplied object is kept by reference and becomes the cached value.
            isConvertedToCpp_[index] = true;

            if (!hasDependentFields_)
            {
                int fieldOffset = fieldOffsets_[index];

                /*
                * Changed from "byte fieldLength = 0;" per dataDecoder test case bug.
                * unsignedShortToByteArray(...), below, has byte inputs. 32k is too big to fit in a byte.
                */
                ushort fieldLength = 0;
                FieldDescription pfd = fieldDescriptions[index];

                VariableLengthFieldDescription pvlfd = pfd as VariableLengthFieldDescription;
                if ((pvlfd != null) && pvlfd.isVariableLength())
                {
                    if (fields_[index] == null)
                    {
                        fieldLength = 0;
                    }
                    else if (pfd as HexFieldDescription != null)
                    {
                        var temp = (CByteArray)fields_[index];
                        if (temp != null)
                        {
                            fieldLength = (ushort)temp.GetSize();
                        }
                    }
                    else
                    {
                        CString temp = (CString)fields_[index];
                        if (temp != null)
                        {
                            // For text fields the prefix counts characters, which equals the byte
                            // count only for single-byte encodings.
                            fieldLength = (ushort)temp.GetLength();
                        }
                    } // end of else

                    BinaryConverter.unsignedShortToByteArray(fieldLength, as400Data_, fieldOffset);
                    fieldOffset += 2;
                }

                // Get the data type.
                AS400DataType dt = pfd.getDataType();

                if (fields_[index] != null)
                {
                    // With a fixed layout the value is encoded into the buffer right away, so
                    // getContents returns current bytes.
                    dt.toBytes(fields_[index], as400Data_, fieldOffset);
                }
                else
                {
                    // A null value writes the type's default bytes, so the buffer holds the
                    // default while the null flag marks the field.
                    dt.toBytes(dt.getDefaultValue(), as400Data_, fieldOffset);
                }

                isConvertedToAS400_[index] = true;
            }
            else
            {
                // For dependent layouts the buffer is not touched; getContents rebuilds it from
                // fields_.
                isConvertedToAS400_[index] = false;
            }
        }

        /*
         * Sets the format of this record.
         * @param recordLayout The record format.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         * @exception ExtendedIllegalStateException If the object's state is not valid.
         */
        public void setRecordFormat(
            RecordFormat pRecordFormat)
        // @setRecordFormat begin
        // @setRecordFormat end
        {
            // Reapplying a format discards all current field values and resets them to defaults.
            initializeRecord(pRecordFormat);
        }

        /*
         * Sets the name of this record.
         * @param name The name to use to identify this record.
         */
        public void setRecordName(
            CString name)
        {
            // The reference is stored without copying, whereas getRecordName returns a copy.
            name_ = name;
        }

        /*
         * Sets the number of this record.
         * @param recordNumber The number to use to identify this record.
         * @exception ExtendedIllegalArgumentException If a value is not valid.
         */
        public void setRecordNumber(
            int recordNumber)
        // @setRecordNumber begin
        // @setRecordNumber end
        {
            // 0 is accepted; only negative numbers are rejected.
            if (recordNumber < 0)
                throw new ExtendedIllegalArgumentException("recordNumber", 4);

            recordNumber_ = recordNumber;
        }

        /*
         * Returns a string representation of this Record.
         * @return a string representation of this Record
         */
        public CString toString()
        {
            StringBuffer buffer = new StringBuffer();
            CObject field = null;

            for (int i = 0; i < fields_.GetSize(); i++)
            {
                try
                {
                    // A field that fails to decode is rendered as NULL instead of stopping the
                    // whole rendering.
                    field = getField(i);
                }
                catch
                {
                    field = null;
                }
                if (field == null)
                {
                    buffer.append("NULL");
                }
                else
                {
                    CByteArray pByteArray = field as CByteArray;
                    if (pByteArray != null)
                    {
                        buffer.append(new CString(pByteArray));
                    }
                    else
                    {
                        CArray<CObject> pArray = field as CArray<CObject>;
                        if (pArray != null)
                        {
                            for (int j = 0; j < pArray.GetSize(); j++)
                            {
                                buffer.append(toStringHelper(pArray.GetAt(j)));
                            }
                        }
                        else
                        {
                            CString pString = field as CString;
                            if (pString != null)
                            {
                                buffer.append(pString);
                            }
                            else
                            {
                                Object pObject = field as Object;
                                if (null != pObject)
                                {
                                    buffer.append(pObject.toString());
                                }
                            }
                        }
                    }
                }

                buffer.append(" ");
            }

            // The trailing separator space is removed. With no fields the buffer is empty and
            // Substring(0, -1) throws.
            return new CString(buffer.toString().Substring(0, buffer.length() - 1));
        }

        private CArray<CObject> fields_ = new CArray<CObject>();
        /// <summary>
        /// The data types that setContents sized from length dependencies; null for the others.
        /// </summary>
        private CArray<AS400DataType> dataTypes_ = new CArray<AS400DataType>();
        private CArray<int> fieldOffsets_ = new CArray<int>();
        /// <summary>
        /// "Cpp" marks the decoded object form in fields_, and "AS400" marks the encoded bytes in
        /// as400Data_.
        /// </summary>
        private CArray<bool> isConvertedToCpp_ = new CArray<bool>();
        private CArray<bool> isConvertedToAS400_ = new CArray<bool>();
        private CByteArray as400Data_ = new CByteArray();
        private CString name_ = new CString();
        private CArray<bool> nullFieldMap_ = new CArray<bool>();
        private CArray<CObject> returnFields_ = new CArray<CObject>();
        private CArray<CObject> keyFields = new CArray<CObject>();
        /// <summary>
        /// Reused by getContents for dependent layouts; callers receive this shared instance.
        /// </summary>
        private CByteArray toBytes = new CByteArray();
        private bool hasDependentFields_;
        private int recordLength_;
        private int recordNumber_;
        private RecordFormat pRecordFormat_;

    }
}
