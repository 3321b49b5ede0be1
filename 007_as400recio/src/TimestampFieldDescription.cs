using System;

namespace as400recio
{
    public class TimestampFieldDescription : FieldDescription
    {
        /// <summary>
        /// Creates an empty instance of a TimestampFieldDescription object.
        /// </summary>
        public TimestampFieldDescription()
        {
        }

        /// <summary>
        /// Creates an AS400 timestamp field description.
        /// </summary>
        /// <param name="dataType">The AS400 data type for this field.</param>
        /// <param name="name">Name of the field description.</param>
        public TimestampFieldDescription(AS400Text dataType, CString name)
        : base(dataType, name)
        {
        }

        /// <summary>
        /// Creates an AS400 timestamp field description.
        /// </summary>
        /// <param name="dataType">The AS400 data type for this field.</param>
        /// <param name="name">Name of the field description.</param>
        /// <param name="ddsName">DDS name of the field description.</param>
        public TimestampFieldDescription(AS400Text dataType, CString name, CString ddsName)
        : base(dataType, name, ddsName)
        {
        }

        /// <summary>
        /// This method returns the field description in DDS (Data Description
        /// Specifications) source form.  DDS is the set of keywords and entries
        /// typed in the data description specifications column of the Source Entry
        /// Utility (SEU) to define AS400 files or used as the source input for the
        /// CRTPF and CRTLF CL (control language) commands.  The length of the
        /// resulting CString is a minimum of 80 characters dependent on the input
        /// data.  If the DDS required to completely describe the object exceeds the
        /// 80 character record length, the descriptions are truncated at 80 characters.
        /// </summary>
        /// <returns>The string containing the DDS source.</returns>
        override public CString getDDSDescription()
        {
            // The same column layout as the time description: a name padded to 10, the reference
            // flag in column 11, then the type letter.
            StringBuffer buffer = new StringBuffer(ddsName_);

            //Align the type and usage
            while (buffer.length() < 10)
            {
                buffer.append(" ");
            }

            //Check to see if this is a reference field - that's not valid for DDS
            if (refFld_ != new CString(""))
            {
                // "R" marks a reference field; a blank keeps the column width the same.
                buffer.append("R");
            }
            else
            {
                buffer.append(" ");
            }

            //Add some spaces
            buffer.append("     ");

            //Add the data type
            buffer.append("Z");

            //More spaces
            buffer.append("  ");

            //And more spaces
            buffer.append("       ");

            //Add the functions
            CString functions = getFieldFunctions();
            if (functions != new CString(""))
            {
                buffer.append(functions);
            }

            //Check to see if the default exists.
            if (defaultValue_ != null)
            {
                CString defVal = (CString)defaultValue_;
                if (defVal == null)
                {
                    throw new NullPointerException("pStr");
                }
                // The default value is quoted as in DFT('value'), followed by a space that the
                // final Trim removes.
                buffer.append(new CString("DFT('") + defVal + "') ");
            }

            //Trim the result and return
            return buffer.toString().Trim();
        }

        /// <summary>
        /// Set the type of AS400 data type for the field description.
        /// </summary>
        /// <param name="dataType">AS400 datat type.</param>
        /// <exception cref="NullPointerException">If the dataType parameter is null.</exception>
        public void setDataType(AS400Text dataType)
        {
            if (dataType == null)
            {
                throw new NullPointerException("dataType");
            }
            dataType_ = dataType;
            // length_ is set from the new type on every call, keeping the length in step with the
            // data type.
            length_ = dataType.getByteLength();
        }

        /// <summary>
        /// Set the field's default value.
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <exception cref="NullPointerException">If the defaultValue parameter is null.</exception>
        public void setDFT(CString defaultValue)
        {
            if (defaultValue == null)
            {
                throw new NullPointerException("defaultValue");
            }

            // Null is refused. Once set, a default is always written as a DFT keyword.
            defaultValue_ = defaultValue;
        }
    }
}
