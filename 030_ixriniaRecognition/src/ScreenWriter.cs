using System;
using System.Runtime.InteropServices;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Recognition {
	/// <summary>
	/// Default implementation of a screen writer, used for writing transmittable screens
	/// </summary>
    public class ScreenWriter : IScreenWriter {
		/// <summary>	Buffer writer        				</summary>
		private BufferWriter m_BufferWriter;

		/// <summary>
		/// Initializes a new instance of the ScreenWriter class
		/// </summary>
		/// <param name="bufferWriter">BufferWriter</param>
		/// <param name="rows">    	Rows in the screen 						</param>
		/// <param name="columns"> 	Columns in the screen 						</param>
		/// <param name="flags">   	The flags						</param>
		/// <param name="propertyWriter">properties of the screen</param>
        public ScreenWriter(BufferWriter bufferWriter, short rows, short columns, uint flags, PropertyWriter propertyWriter) {
            m_BufferWriter = bufferWriter;

            SCRREC scrRec;
            // sSize carries the header size so that the reader can verify the record.
            scrRec.sSize = (ushort)Marshal.SizeOf(typeof(SCRREC));
            scrRec.sRows = rows;
            scrRec.sCols = columns;
            scrRec.dwFlags = flags;
            // The count must match the properties in the buffer below, or the reader will
            // misalign.
            scrRec.sProps = (short)propertyWriter.PropertiesWrittenCount;

            bufferWriter.Write(MarshalHelper.RawSerialize<SCRREC>(scrRec));
            // The property bytes come straight after the header, which is the order ScreenReader
            // reads them in.
            bufferWriter.Write(propertyWriter.BufferWriter.Buffer);
        }

		/// <summary>
		/// Write an attribute
		/// </summary>
		/// <param name="row">	Row number 		</param>
		/// <param name="column">	Column number 		</param>
        public void WriteNewAttribute(short row, short column) {
            // A bare attribute is written as a length-1 field of class 0x1000 with no flags or
            // properties.
            WriteFieldHeader(row, column, 1, 0x1000, 0, 0);
        }

		/// <summary>
		/// Writes a new text
		/// </summary>
		/// <param name="row">	Row number 		</param>
		/// <param name="column">	Column number 		</param>
		/// <param name="text">	The text 						</param>
        public void WriteNewText(short row, short column, string text) {
            // The length is the character count, and no properties follow this header.
            WriteFieldHeader(row, column, (short)text.Length, (short)Repository.Interfaces.FieldClass.Text, 0, 0);
            m_BufferWriter.Write(text);
        }

		/// <summary>
		/// Write a field
		/// </summary>
		/// <param name="row">		Row number		</param>
		/// <param name="column">	Column number		</param>
		/// <param name="length">	Length of the field in characters 						</param>
		/// <param name="_class">	The class of the field 						</param>
		/// <param name="flags">  	The flags  						</param>
		/// <param name="text">  	The text  						</param>
		/// <param name="propertyWriter">properties of the field</param>
        public virtual void WriteField(short row, short column, short length, short _class, uint flags, string text, PropertyWriter propertyWriter) {
            // The text parameter is not written; only the header and the property bytes are.
            WriteFieldHeader(row, column, length, _class, flags, (short)propertyWriter.PropertiesWrittenCount);

            m_BufferWriter.Write(propertyWriter.BufferWriter.Buffer);
        }

		/// <summary>
		/// Writes a field header
		/// </summary>
		/// <param name="row">	Row number 		</param>
		/// <param name="column">	Column number 		</param>
		/// <param name="length">	The length 						</param>
		/// <param name="_class"> 	The class 						</param>
		/// <param name="flags"> 	The flags 						</param>
		/// <param name="sProps">	The properties 						</param>
        private void WriteFieldHeader(short row, short column, short length, short _class, uint flags, short sProps) {
            FLDREC fldRec;
            // The size is stored as a signed short here but as an unsigned short in the screen
            // header.
            fldRec.sSize = (short)Marshal.SizeOf(typeof(FLDREC));
            fldRec.sRow = row;
            fldRec.sCol = column;
            fldRec.sLen = length;
            fldRec.sClass = _class;
            fldRec.dwFlags = flags;
            fldRec.sProps = sProps;

            m_BufferWriter.Write(MarshalHelper.RawSerialize<FLDREC>(fldRec));
        }
    }
}
