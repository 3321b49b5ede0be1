using System.Collections.Generic;
using System.Linq;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Recognition {
    /// <summary>
    /// Reads a compiled screen from a buffer
    /// </summary>
    public class ScreenReader {
        /// <summary>
        /// Record-internal field property codes; they carry 0x4000 and are not loaded as
        /// properties of the field.
        /// </summary>
        public enum FieldProperty : int {
            /// <summary>The screen ID that owns the stored record.</summary>
            Owner = 0x7FFF,
        }

        /// <summary>
        /// Gets the number of rows in the presentation space
        /// </summary>
        public short Rows {
            get;
            private set;
        }

        /// <summary>
        /// Gets the number of columns in the presentation space
        /// </summary>
        public short Columns {
            get;
            private set;
        }

        /// <summary>
        /// Gets the screen flags
        /// </summary>
        public uint Flags {
            get;
            private set;
        }

        /// <summary>
        /// Gets the screen properties
        /// </summary>
        public Dictionary<ushort, CodeTypeValueTuple> Properties {
            get;
            private set;
        }

        /// <summary>
        /// Gets the collection of fields
        /// </summary>
        public List<Field> Fields {
            get;
            private set;
        }

        /// <summary>
        /// Initializes an instance of the ScreenReader class.
        /// </summary>
        /// <param name="bufferReader">Buffer to read.</param>
        /// <param name="callback">Called in the event of a property type mismatch.</param>
        public ScreenReader(BufferReader bufferReader, PropertyTypeErrorCallbackDelegate callback = null) {
            // Both collections are created first, so they are empty rather than null if a later
            // read throws.
            Properties = new Dictionary<ushort, CodeTypeValueTuple>();
            Fields = new List<Field>();

            // The header is read at its fixed marshalled size, and its sSize field is then checked
            // against that size.
            var scrRec = MarshalHelper.RawDeserialize<SCRREC>(bufferReader.ReadBlock(System.Runtime.InteropServices.Marshal.SizeOf(typeof(SCRREC))));
            // A declared size smaller than the structure means the record is truncated or is not a
            // screen header.
            if (scrRec.sSize < System.Runtime.InteropServices.Marshal.SizeOf(typeof(SCRREC))) {
                throw new NewlookRuntimeException("Screen header record is corrupt!");
            }

            Rows = scrRec.sRows;
            Columns = scrRec.sCols;
            Flags = scrRec.dwFlags;

            // Properties must be read before fields because they come directly after the header in
            // the buffer.
            ReadScreenProperties(bufferReader, scrRec.sProps, callback);

            // Every remaining byte is taken as field records.
            ReadScreenFields(bufferReader, callback);
        }

        /// <summary>
        /// Reads the screen properties from the buffer.
        /// </summary>
        /// <param name="bufferReader">Buffer to read.</param>
        /// <param name="numberOfProperties">Number of properties.</param>
        /// <param name="callback">Called in the event of a property type mismatch.</param>
        private void ReadScreenProperties(BufferReader bufferReader, short numberOfProperties, PropertyTypeErrorCallbackDelegate callback) {
            System.Collections.Generic.List<TypeExceptionData> exceptions = new List<TypeExceptionData>();

            using (PropertyReader propertyReader = new PropertyReader(bufferReader)) {
                // Exactly numberOfProperties headers are read, so a wrong count shifts every later
                // read in the buffer.
                for (int i = 0; i < numberOfProperties; i++) {
                    PropertyHeader header = propertyReader.NextHeader();

                    Value value;
                    System.Exception exception;
                    if (header.TryReadValue(out value, out exception)) {
                        // A duplicate code overwrites the earlier entry, so the last value wins.
                        Properties[(ushort)header.Code()] = new CodeTypeValueTuple((ushort)header.Code(), (ushort)header.Type(), value);
                    } else {
                        // A failed read without an exception is dropped silently and is not
                        // reported.
                        if (exception != null) {
                            // Screen-level properties have no position, so Row and Column are -1.
                            TypeExceptionData typeException = new TypeExceptionData() { exception = exception, Column = -1, Row = -1, PropertyCode = header.Code(), PropertyType = header.Type() };
                            exceptions.Add(typeException);
                        }
                    }
                }
            }

            // Errors are reported once, in a batch, after all properties are read, and only when a
            // callback was given.
            if (exceptions.Count > 0 && callback != null) {
                callback(exceptions);
            }
        }

        /// <summary>
        /// Reads all of the screen's fields from the buffer.
        /// </summary>
        /// <param name="bufferReader">Buffer to read.</param>
        /// <param name="callback">Called in the event of a property type mismatch.</param>
        private void ReadScreenFields(BufferReader bufferReader, PropertyTypeErrorCallbackDelegate callback) {
            // Reading stops at end of buffer, so a truncated field record throws inside Field.
            while (!bufferReader.Eof) {
                Fields.Add(new Field(bufferReader, callback));
            }
        }

        /// <summary>
        /// Represents a compiled screen field
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("HostField(Class: {Class}, Row: {Row}, Col: {Column}, Len: {Length}, Text: {Text}")]
        public class Field {
            /// <summary>
            /// Gets the row of the field
            /// </summary>
            public short Row {
                get;
                private set;
            }

            /// <summary>
            /// Gets the column of the field
            /// </summary>
            public short Column {
                get;
                private set;
            }

            /// <summary>
            /// Gets the length of the field
            /// </summary>
            public short Length {
                get;
                private set;
            }

            /// <summary>
            /// Gets the class of the field
            /// </summary>
            public short Class {
                get;
                private set;
            }

            /// <summary>
            /// Gets the flags of the field
            /// </summary>
            public uint Flags {
                get;
                private set;
            }

            /// <summary>
            /// Gets the text of the field
            /// </summary>
            public string Text {
                get;
                private set;
            }

            /// <summary>
            /// Gets the properties of the field
            /// </summary>
            public Dictionary<ushort, CodeTypeValueTuple> Properties {
                get;
                private set;
            }

            /// <summary>
            /// Initializes an instance of the Field class.
            /// </summary>
            /// <param name="bufferReader">Buffer to read.</param>
            /// <param name="callback">Called in the event of a property type mismatch.</param>
            public Field(BufferReader bufferReader, PropertyTypeErrorCallbackDelegate callback = null) {
                Properties = new Dictionary<ushort, CodeTypeValueTuple>();
                Text = string.Empty;

                var fldRec = MarshalHelper.RawDeserialize<FLDREC>(bufferReader.ReadBlock(System.Runtime.InteropServices.Marshal.SizeOf(typeof(FLDREC))));
                if (fldRec.sSize < System.Runtime.InteropServices.Marshal.SizeOf(typeof(FLDREC))) {
                    // A field record whose declared size is smaller than FLDREC is rejected.
                    throw new NewlookRuntimeException();
                }

                // The unsigned compare also maps negative classes to Text, so any class beyond
                // Text is read as text.
                if ((ushort)fldRec.sClass > (ushort)Repository.Interfaces.FieldClass.Text) {
                    fldRec.sClass = (short)Repository.Interfaces.FieldClass.Text;
                }

                if (fldRec.sClass == (short)Repository.Interfaces.FieldClass.Text) {
                    // Text is UTF-16, two bytes per character, and its length comes from sLen. For
                    // example, an sLen of 5 reads 10 bytes.
                    Text = System.Text.Encoding.Unicode.GetString(bufferReader.ReadBlock(fldRec.sLen * 2));
                    // This read consumes the two-byte pad that follows the text.
                    bufferReader.ReadInt16(); // Pad to align to 4 bytes.
                }

                // This remapping runs after the text read, so Output fields never consume text
                // bytes.
                if (fldRec.sClass == (short)Repository.Interfaces.FieldClass.Output) {
                    fldRec.sClass = (short)Repository.Interfaces.FieldClass.Attrib;
                }

                // A Boiler field is reclassed as 99 unless it sits on row 99.
                if (fldRec.sClass == (short)Repository.Interfaces.FieldClass.Boiler && fldRec.sRow != 99) {
                    fldRec.sClass = 99;
                }

                Row = fldRec.sRow;
                Column = fldRec.sCol;
                Length = fldRec.sLen;
                Class = fldRec.sClass;
                Flags = fldRec.dwFlags;

                ReadFieldProperties(bufferReader, fldRec.sProps, callback);
            }

            /// <summary>
            /// Reads the field properties from the buffer.
            /// </summary>
            /// <param name="bufferReader">Buffer to read.</param>
            /// <param name="numberOfProperties">Number of properties.</param>
            /// <param name="callback">Called in the event of a property type mismatch.</param>
            private void ReadFieldProperties(BufferReader bufferReader, short numberOfProperties, PropertyTypeErrorCallbackDelegate callback) {
                System.Collections.Generic.List<TypeExceptionData> exceptions = new List<TypeExceptionData>();

                using (PropertyReader propertyReader = new PropertyReader(bufferReader)) {
                    for (int i = 0; i < numberOfProperties; i++) {
                        PropertyHeader header = propertyReader.NextHeader();

                        Value value;
                        System.Exception exception;
                        if (header.TryReadValue(out value, out exception)) {
                            Properties[(ushort)header.Code()] = new CodeTypeValueTuple((ushort)header.Code(), (ushort)header.Type(), value);
                        } else {
                            if (exception != null) {
                                // Field errors record the field's Row and Column, which are set
                                // before this method is called.
                                TypeExceptionData typeException = new TypeExceptionData() { exception = exception, Column = Column, Row = Row, PropertyCode = header.Code(), PropertyType = header.Type() };
                                exceptions.Add(typeException);

                            }
                        }
                    }
                }

                if (exceptions.Count > 0 && callback != null) {
                    callback(exceptions);
                }
            }
        }
    }
}
