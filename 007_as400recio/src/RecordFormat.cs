using System;
using ixrinia.Utilities;

namespace as400recio
{

    /*
     Class RecordFormat

     Description
     -----------

         A <i>RecordFormat</i> represents a data structure which contains one or more
         FieldDescriptions.  A RecordFormat may be passed to a File
         to identify the format of the file.  A RecordFormat can also
         be passed to a Record to give it a structure.

         A Record is a general data structure.  It performs data
         conversion to and from AS/400 and non-AS/400 data
         types.  A Record contains a CObject per field.  A Record may have type CByteArray.
         A type of CByteArray means the field represents an
         array of bytes.

         A RecordFormat may be used to match all or part of an
         externally described AS/400 file.  Methods are provided to get
         information about the file as well as the fields contained within
         the file.

     */
    public class RecordFormat : IDisposable
    {
        /* default constructor */
        public RecordFormat()
        // @superConstruct begin
        // @superConstruct end
        {
            // A format built this way has an empty name; names given to the other constructors and
            // setName are upper-cased.
            hasDependentFields_ = false;
            name_ = new CString();
            keyFieldDescriptions_.SetSize(0);
            // @construct begin
            // @construct end
        }

        public RecordFormat(
            CString name)
        // @superConstruct begin
        // @superConstruct end
        {
            hasDependentFields_ = false;
            // @construct begin
            name_ = name.MakeUpper(); //@kk
            // @construct end
            keyFieldDescriptions_.SetSize(0);
        }

        public RecordFormat(
            string name)
        // @superConstruct begin
        // @superConstruct end
        {
            hasDependentFields_ = false;
            // @construct begin
            name_ = new CString(name).MakeUpper();
            // @construct end
            keyFieldDescriptions_.SetSize(0);
        }

        public virtual void Dispose()
        {
            // @dispose begin
            for (int i = keyFieldDescriptions_.GetSize(), j = 0; j < i; j++)
            {
                // Dispose only clears the key references; the field descriptions and maps are left
                // in place.
                keyFieldDescriptions_[j] = null;
            }

            // @dispose end
        }

        /*
         * Add a FieldDescription to this record format.  The order that fields
         * are added dictates the offset of each field in the data format.
         * @param field The field description.
         */
        public void addFieldDescription(
            FieldDescription field)
        {
            // The index is the position before the add, so it matches the description's index in
            // fieldDescriptions_.
            Integer index = new Integer(fieldDescriptions_.GetSize());

            // A duplicate field name replaces the map entry, so name lookup then finds the later
            // field while both stay in the list.
            fieldNameToIndexMap_.put(field.getFieldName(), index);
            fieldDescriptions_.Add(field);
            // The dependency arrays grow in step with the descriptions, so every field starts with
            // -1 for both.
            lengthDependentFields_.Add((int)AnonymousEnum.NOT_DEPENDENT_);
            offsetDependentFields_.Add((int)AnonymousEnum.NOT_DEPENDENT_);
        }

        /*
         * Defines the specified field as a key field.
         * @param index The index of the field description. Fields are
         * numbered starting with 0.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public void addKeyFieldDescription(
            int index)
        // @withParms1 begin
        // @withParms1 end
        {
            // Adding the same field twice adds a second key entry, and the name map keeps the
            // later key position.
            if ((index < 0) || (index > fieldDescriptions_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            FieldDescription field = fieldDescriptions_.GetAt(index);
            Integer numberKeyFields = new Integer(keyFieldDescriptions_.GetSize());
            // The key map stores the position in the key list, not the field index.
            keyFieldNameToIndexMap_.put(field.getFieldName(), numberKeyFields);
            keyFieldDescriptions_.Add(field);
        }

        /*
         * Defines the specified field as a key field.
         * If no key fields are defined, then all fields in the
         * record format are used when a key field value is needed.
         * @param name The name of the field description.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public void addKeyFieldDescription(
            CString name)
        // @AllParms begin
        // @AllParms end
        {
            // An unknown name throws from getIndexOfFieldName.
            addKeyFieldDescription(this.getIndexOfFieldName(name));
        }

        /*
         * Returns a specified field description.
         * @param index The index of the field description. Fields are
         * numbered starting with 0.
         * @return The field description.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public FieldDescription getFieldDescription(
            int index)
        // @Parms1 begin
        // @Parms1 end
        {
            if ((index < 0) || (index > fieldDescriptions_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            return fieldDescriptions_.GetAt(index);
        }

        /*
         * Returns a specified field description.
         * @param name The name of the field description.
         * @return The field description.
         * @exception ExtendedIllegalArgumentException If a name is not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public FieldDescription getFieldDescription(
            CString name)
        {
            return fieldDescriptions_.GetAt(this.getIndexOfFieldName(name));
        }

        /*
         * Returns a collection of all the field descriptions.
         * @return All the field descriptions.
         */
        public CArray<FieldDescription> getFieldDescriptions()
        // @Parms2 begin
        // @Parms2 end
        {
            // The live list is returned, and Record reads and changes its descriptions directly.
            return fieldDescriptions_;
        }

        /*
         * Returns the file field names.  A file is comprised of one or more
         * fields.  This method returns all the field names.
         * @return The field names of the file.
         */
        public CArray<CString> getFieldNames()
        {
            int numberOfNames = fieldDescriptions_.GetSize();
            // names is reused by each call, so a later call overwrites what an earlier one
            // returned.
            names.SetSize(numberOfNames);
            for (int i = 0; i < numberOfNames; i++)
            {
                names[i] = fieldDescriptions_.GetAt(i).getFieldName();
            }

            return names;
        }

        /*
         * Returns whether the record format contains dependent fields.
         * @return true means the record format contains dependent fields;
         * false means it does not.
         */
        public bool getHasDependentFields()
        // @getHasDependentFields begin
        // @getHasDependentFields end
        {
            return hasDependentFields_;
        }

        /*
         * Returns the location in the collection of a field description
         * that has a specified name.  For use when the field description
         * object is not sufficient to do the job.
         * @param name The name of the field description.
         * @return The index.
         * @exception ExtendedIllegalArgumentException If the name is not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public int getIndexOfFieldName(
            CString name)
        {
            // Lookups match the stored name exactly; no upper-casing is applied, unlike the format
            // name.
            Integer indexObject = (Integer)fieldNameToIndexMap_.get(new CString(name));

            if (indexObject == null)
            {
                throw new ExtendedIllegalArgumentException(new CString("name (") + name + new CString(")"), 5);
            }

            return indexObject.intValue();
        }

        /*
         * Returns the location in the collection of a keyfield description
         * that has a specified name.  For use when the keyfield description
         * object is not sufficient to do the job.
         * @param name The name of the field description.
         * @return The index.
         * @exception ExtendedIllegalArgumentException If the name is not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public int getIndexOfKeyFieldName(
            CString name)
        {
            Integer indexObject = (Integer)keyFieldNameToIndexMap_.get(new CString(name));

            if (indexObject == null)
            {
                throw new ExtendedIllegalArgumentException(new CString("name (") + name + new CString(")"), 5);
            }

            return indexObject.intValue();
        }

        public bool IsKeyField(CString name)
        {
            // A missing name means the field is not a key; this never throws.
            if (keyFieldNameToIndexMap_.get(new CString(name)) == null)
                return false;

            return true;
        }

        /*
         * Returns the key field description at a particular location in
         * the collection.
         * @param index The index of the key field description. Key fields
         * are numbered starting with 0.
         * @return The key field description.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public FieldDescription getKeyFieldDescription(
            int index)
        // @Parms3 begin
        // @Parms3 end
        {
            // The bound is the total field count, not the key count, so an index past the key list
            // but below the field count is not rejected here.
            if ((index < 0) || (index > fieldDescriptions_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            return keyFieldDescriptions_.GetAt(index);
        }

        /*
         * Returns a specified key field description.
         * @param name The name of the key field description.
         * @return The key field description.
         * @exception ExtendedIllegalArgumentException If a name is not valid.
         * @exception ExtendedIllegalStateException If the object's
         * state is not valid.
         */
        public FieldDescription getKeyFieldDescription(
            CString name)
        {
            return keyFieldDescriptions_.GetAt(this.getIndexOfKeyFieldName(new CString(name)));
        }

        /*
         * Returns a collection of all the key field descriptions.
         * @return The key field descriptions.
         */
        public CArray<FieldDescription> getKeyFieldDescriptions()
        // @Parms4 begin
        // @Parms4 end
        {
            return keyFieldDescriptions_;
        }

        /**
         * Returns the key field names.  A file is comprised of one or more
         * fields.  A RecordFormat defines the fields being used.  The
         * key fields of a RecordFormat are used by the I/O Feedback Area
         * to give information on the key fields used to retrieve a particular
         * record.  This order of key fields is the same order as the key
         * fields were added with addKeyFieldDescription(RecordFormat.addKeyFieldDescription).
         *
         * @return The key fields.
         */
        public CArray<CString> getKeyFieldNames()
        {
            int numberOfKeyFields = keyFieldDescriptions_.GetSize();
            // A new array is built on each call, so results from getFieldNames are left intact.
            CArray<CString> keyNames = new CArray<CString>();
            keyNames.SetSize(numberOfKeyFields);
            for (int i = 0; i < numberOfKeyFields; i++)
            {
                keyNames[i] = keyFieldDescriptions_[i].getFieldName();
            }

            return keyNames;
        }

        /*
         * Returns the dependent field description at a particular location in
         * the collection.  If the dependent field does not have a length dependency,
         * it will return an invalid index value (-1).
         * field descriptions have length dependencies.
         * @param index The world "index" is a bit deceptive.. this should be the index
         * of the DEPENDENT field, not the field depended on.
         * @return The index of the field that field with the specified index contains a dependency on.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public int getLengthDependency(
            int index)
        // @Parms3 begin
        // @Parms3 end
        {
            if ((index < 0) || (index > fieldDescriptions_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            // The value is -1 for a field with no length dependency.
            return lengthDependentFields_[index];
        }

        /*
         * Returns the dependent field description at a particular location in
         * the collection.  If the dependent field does not have a length dependency,
         * it will return an invalid index value (-1).
         * field descriptions have length dependencies.
         * @param name The name of the field description.
         * @return The index of the field that field with the specified index contains a dependency on.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public int getLengthDependency(
            CString name)
        // @Parms3 begin
        // @Parms3 end
        {
            // An unknown name throws before the array is indexed.
            return lengthDependentFields_[this.getIndexOfFieldName(name)];
        }

        /*
         * Returns the record format name.
         * @return The name of the record format.
         */
        public CString getName()
        // @getName begin
        // @getName end
        {
            return new CString(name_);
        }

        /*
         * Returns a new record for this record format.  The record is
         * created with no data.
         * @return A new record for this record format; null if the record format
         * object does not contain any field descriptions.
         */
        public Record getNewRecord()
        // @getNewRecord begin
        // @getNewRecord end
        {
            // An empty format gives null rather than an exception because Record rejects formats
            // without fields.
            if (fieldDescriptions_.GetSize() == 0)
                return null;
            else
                return new Record(this, null);
        }

        /*
         * Returns a new record for this record format.  The record is
         * created with no data.
         * @param recordName The name to be used to identify the record.
         * @return A new record for this record format; null if the record format
         * object does not contain any field descriptions.
         * @exception ExtendedIllegalArgumentException If the record name is not valid.
         */
        public Record getNewRecord(CString recordName)
        // @Parms7 begin
        // @Parms7 end
        {
            // The name may be null; Record then uses an empty name.
            if (fieldDescriptions_.GetSize() == 0)
                return null;
            else
                return new Record(this, recordName);
        }

        /*
         * Returns a new record for this record format.
         * @param contents The data used to create the record object.
         * @return A new record for this record format; null if the record format
         * object does not contain any field descriptions.
         * @exception ExtendedIllegalArgumentException If the contents are not valid.
         */
        public Record getNewRecord(CByteArray contents)
        // @Parms5 begin
        // @Parms5 end
        {
            return getNewRecord(contents, 0);
        }

        /*
         * Returns a new record for this record format.
         * @param contents The data used to create the record object.
         * @param recordName The name to be used to identify the record.
         * @return A new record for this record format; null if the record format
         * object does not contain any field descriptions.
         * @exception ExtendedIllegalArgumentException If a parameter is not valid.
         */
        public Record getNewRecord(CByteArray contents, CString recordName)
        // @Parms9 begin
        // @Parms9 end
        {
            return getNewRecord(contents, 0, recordName);
        }


        /*
         * Returns a new record for this record format.
         * @param contents The data used to create the record object.
         * @param offset The offset in the contents where this record begins.
         * @return A new record for this record format; null if the record format
         * object does not contain any field descriptions.
         * @exception ExtendedIllegalArgumentException If a parameter is not valid.
         */
        public Record getNewRecord(CByteArray contents, int offset)
        // @Parms6 begin
        // @primitive begin
        // @original getNewRecord constraints may
        // throw java.lang.ArrayIndexOutOfBoundsException
        // @Parms6 end
        {
            // Contents is checked before the field count, so an empty format with empty contents
            // still throws.
            if (contents.GetSize() == 0)
            {
                throw new ExtendedIllegalArgumentException("contents", 1);
            }

            if (offset < 0)
            {
                // The offset code here is 2, whereas Record uses 4 for the same check.
                throw new ExtendedIllegalArgumentException("offset", 2);
            }

            if (fieldDescriptions_.GetSize() == 0)
                return null;
            else
                return new Record(this, contents, offset, new CString());
        }

        /*
         * Returns a new record for this record format.
         * @param contents The data used to create the record object.
         * @param offset The offset in the contents where this record begins.
         * @param recordName The name to be used to identify the record.
         * @return A new record for this record format; null if the record format
         * object does not contain any field descriptions.
         * @exception ExtendedIllegalArgumentException If a parameter is not valid.
         */
        public Record getNewRecord(
            CByteArray contents,
            int offset,
            CString recordName)
        // @Parms10 begin
        // @primitive begin
        // @original getNewRecord constraints may
        // throw java.lang.ArrayIndexOutOfBoundsException
        // @Parms10 end
        {
            if (contents.GetSize() == 0)
            {
                throw new ExtendedIllegalArgumentException("contents", 1);
            }

            if (offset < 0)
            {
                throw new ExtendedIllegalArgumentException("offset", 2);
            }

            if (fieldDescriptions_.GetSize() == 0)
                return null;
            else
                return new Record(this, contents, offset, recordName);
        }

        /*
         * Returns the number of field descriptions defined to this record format.
         * @return The number of field descriptions.
         */
        public int getNumberOfFields()
        // @getNumberOfFields begin
        // @getNumberOfFields end
        {
            return fieldDescriptions_.GetSize();
        }

        /*
         * Returns the number of key field descriptions defined to this record format.
         * @return The number of key field descriptions.
         */
        public int getNumberOfKeyFields()
        // @getNumberOfKeyFields begin
        // @getNumberOfKeyFields end
        {
            // A format with no key fields returns 0.
            return keyFieldDescriptions_.GetSize();
        }

        /*
         * Returns the dependent field description at a particular location in
         * the collection.  If the dependent field does not have a length dependency,
         * it will return an invalid index value (-1).
         * field descriptions have length dependencies.
         * @param index The world "index" is a bit deceptive.. this should be the index
         * of the DEPENDENT field, not the field depended on.
         * @return The field that field with the specified index contains a dependency on.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public int getOffsetDependency(
            int index)
        // @getDependency1 begin
        // @getDependency1 end
        {
            if ((index < 0) || (index > fieldDescriptions_.GetSize() - 1))
                throw new ExtendedIllegalArgumentException("index", 4);

            // The value is -1 for a field with no offset dependency.
            return offsetDependentFields_[index];
        }

        /*
         * Returns the dependent field's offset of a field description, if
         * it has an offset dependency.  This allows one to access fields
         * in dependent records by name and gives them mapped objects from
         * an AS/400 collection, etc.
         * @param name The name of this field description.
         * @return The index of the field depended on; -1 if it is not a dependent field.
         * @exception ExtendedIllegalArgumentException If the index is not valid.
         */
        public int getOffsetDependency(
            CString name)
        // @getDependency begin
        // @getDependency end
        {
            return offsetDependentFields_[this.getIndexOfFieldName(name)];
        }

        /*
         * Sets the field description at a particular location in the collection
         * to be dependent on another field.  The dependentField parameter must
         * be higher in the collection than the fieldDependedOn field for this
         * method to work properly.  When a field is dependent, it means
         * that at data conversion/AS/400<->System/400 time, the correct offset will
         * be determined, given the fieldDependedOn objects value.
         * @param dependentField The index of the dependent field.
         * @param fieldDependedOn The index of the field depended on.
         * @exception ExtendedIllegalArgumentException If either index is not valid.
         */
        public void setLengthDependency(
            int dependentField,
            int fieldDependedOn)
        // @setDependency2 begin
        // @setDependency2 end
        {
            if (dependentField < 0)
                throw new ExtendedIllegalArgumentException("dependentField", 4);

            // The second bounds check repeats this one, so fieldDependedOn is only limited by the
            // next rule.
            if (dependentField > (fieldDescriptions_.GetSize()) - 1)
                throw new ExtendedIllegalArgumentException("dependentField", 4);

            if (fieldDependedOn < 0)
                throw new ExtendedIllegalArgumentException("fieldDependedOn", 4);

            if (dependentField > (fieldDescriptions_.GetSize()) - 1)
                throw new ExtendedIllegalArgumentException("dependentField", 4);

            // The depended-on field must come earlier, so its value is decoded before the
            // dependent field during setContents.
            if (fieldDependedOn >= dependentField)
            {
                throw new ExtendedIllegalArgumentException("fieldDependedOn", 2);
            }

            lengthDependentFields_[dependentField] = fieldDependedOn;
            // Once set, the flag is never cleared, and new Records switch to field-by-field
            // decoding and re-encoding.
            hasDependentFields_ = true;
        }

        /*
         * Sets the field description at a particular location in the collection
         * to be dependent on another field.  The dependentField parameter must
         * be higher in the collection than the fieldDependedOn field for this
         * method to work properly.  When a field is dependent, it means
         * that at data conversion/AS/400<->System/400 time, the correct offset will
         * be determined, given the fieldDependedOn objects value.
         * @param dependentField The name of the dependent field.
         * @param fieldDependedOn The name of the field depended on.
         */
        public void setLengthDependency(
            CString dependentField,
            CString fieldDependedOn)
        {
            Int32 indexOfDependedField = getIndexOfFieldName(fieldDependedOn);
            // The depended-on name is resolved first, so an unknown depended-on name is reported
            // before an unknown dependent name.
            setLengthDependency(getIndexOfFieldName(dependentField), indexOfDependedField);
        }

        /*
         * Sets the name of this record format.
         * @param name The name of the record format.
         */
        public void setName(
            CString name)
        // @setName begin
        // @setName end
        {
            // The name is upper-cased for the format name only; field lookups stay exact.
            name_ = name.MakeUpper();
        }

        /*
         * Sets the field description at a particular location in the collection
         * to be dependent on another field.  The dependentField parameter must
         * be higher in the collection than the fieldDependedOn field for this
         * method to work properly.  When a field is dependent, it means
         * that at data conversion/AS/400<->System/400 time, the correct offset will
         * be determined, given the fieldDependedOn objects value.
         * @param dependentField The index of the dependent field.
         * @param fieldDependedOn The index of the field depended on.
         * @exception ExtendedIllegalArgumentException If either index is not valid.
         */
        public void setOffsetDependency(
            int dependentField,
            int fieldDependedOn)
        // @setDependency5 begin
        // @setDependency5 end
        {
            if (dependentField < 0)
                throw new ExtendedIllegalArgumentException("dependentField", 4);

            if (fieldDependedOn < 0)
                throw new ExtendedIllegalArgumentException("fieldDependedOn", 4);

            if (dependentField > (fieldDescriptions_.GetSize()) - 1)
                throw new ExtendedIllegalArgumentException("dependentField", 4);

            // The depended-on field must come earlier, so its value is already decoded when the
            // dependent offset is needed.
            if (fieldDependedOn >= dependentField)
            {
                throw new ExtendedIllegalArgumentException("fieldDependedOn", 2);
            }

            /*
            * We cannot check if fieldDependedOn is dependent on something else, since it might
            * not be setup yet.  This is enforced at data decode time.
            */

            offsetDependentFields_[dependentField] = fieldDependedOn;
            // Record reads this flag when it is initialized, so records created earlier keep their
            // old layout mode.
            hasDependentFields_ = true;
        }

        /*
         * Sets the field description at a particular location in the collection
         * to be dependent on another field.  The dependentField parameter must
         * be higher in the collection than the fieldDependedOn field for this
         * method to work properly.  When a field is dependent, it means
         * that at data conversion/AS/400<->System/400 time, the correct offset will
         * be determined, given the fieldDependedOn objects value.
         * @param dependentField The name of the dependent field.
         * @param fieldDependedOn The name of the field depended on.
         */
        public void setOffsetDependency(
            CString dependentField,
            CString fieldDependedOn)
        {
            Int32 indexOfDependedField = getIndexOfFieldName(fieldDependedOn);
            setOffsetDependency(getIndexOfFieldName(dependentField), indexOfDependedField);
        }

        /// <summary>
        /// -1 is the value stored when a field has no dependency, and Record checks for it.
        /// </summary>
        private enum AnonymousEnum
        { NOT_DEPENDENT_ = -1 };

        private CArray<FieldDescription> fieldDescriptions_ = new CArray<FieldDescription>();
        private Hashtable fieldNameToIndexMap_ = new Hashtable();
        private CArray<FieldDescription> keyFieldDescriptions_ = new CArray<FieldDescription>();
        private Hashtable keyFieldNameToIndexMap_ = new Hashtable();
        /// <summary>
        /// Entries run parallel to fieldDescriptions_, indexed by field.
        /// </summary>
        private CArray<Int32> lengthDependentFields_ = new CArray<int>();
        private CString name_ = new CString();
        private CArray<Int32> offsetDependentFields_ = new CArray<int>();
        private bool hasDependentFields_;
        // Local utility objects
        private CArray<CString> names = new CArray<CString>();
    };
}
