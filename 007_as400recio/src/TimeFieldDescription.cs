using System;

namespace as400recio
{
    public class TimeFieldDescription : FieldDescription
    {
        private CString timeFormat_ = new CString(); //The time format.
        private CString timeSeparator_ = new CString(); //The time separator.

        /// <summary>
        /// Creates an empty instance of a TimeFieldDescription object.
        /// </summary>
        public TimeFieldDescription()
        {
        }

        /// <summary>
        /// Creates an AS400 time field description.
        /// </summary>
        /// <param name="dataType"> The AS400 data type for this field. </param>
        /// <param name="name">Name of the field description.</param>
        public TimeFieldDescription(AS400Text dataType, CString name)
        : base(dataType, name)
        {
        }

        /// <summary>
        /// Creates an AS400 time field description.
        /// </summary>
        /// <param name="dataType">The AS400 data type for this field.</param>
        /// <param name="name">Name of the field description.</param>
        /// <param name="ddsName">DDS name of the field description.</param>
        public TimeFieldDescription(AS400Text dataType, CString name, CString ddsName)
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
        public override CString getDDSDescription()
        {
            // The DDS name begins the line and is padded to 10 columns. For example, "TIME1" gets
            // 5 spaces, so the reference flag lands in column 11. A name longer than 10 is not cut
            // and shifts every later column.
            StringBuffer buffer = new StringBuffer(ddsName_);

            //Align the type and usage
            while (buffer.length() < 10)
            {
                buffer.append(" ");
            }

            //Check to see if this is a reference field - that's not valid for DDS
            if (refFld_ != new CString(""))
            {
                // With a 10-character name, "R" or a blank sits in column 11. Five blanks follow,
                // so the type letter lands in column 17.
                buffer.append("R");
            }
            else
            {
                buffer.append(" ");
            }

            //Add some spaces
            buffer.append("     ");

            //Add the data type
            buffer.append("T");

            //More spaces
            buffer.append("  ");

            //And more spaces
            buffer.append("       ");

            //Add the functions
            CString functions = getFieldFunctions();
            // When there are no field functions, nothing is added and the keyword area starts
            // straight after the 9 blanks.
            if (functions != new CString(""))
            {
                buffer.append(functions);
            }

            //Get the timeformat
            if (timeFormat_ != new CString(""))
            {
                // Each keyword ends with a space to separate it from the next; the final Trim
                // removes the last one.
                buffer.append(new CString("TIMFMT(") + timeFormat_ + new CString(") "));
            }
            //Get the time separator
            if (timeSeparator_ != new CString(""))
            {
                // An empty separator leaves TIMSEP out of the output entirely.
                buffer.append(new CString("TIMSEP(") + timeSeparator_ + ") ");
            }

            //Check to see if the default exists.
            if (defaultValue_ != null)
            {
                CString defVal = (CString)defaultValue_;
                if (defVal == null)
                {
                    throw new NullPointerException("pStr");
                }
                // The default value is written between single quotes, as in DFT('value').
                buffer.append(new CString("DFT('") + defVal + "') ");
            }

            //Trim the result and return
            return buffer.toString().Trim();
        }

        /// <summary>
        /// Accessor method to retrieve the time format.
        /// </summary>
        /// <returns>Time format.</returns>
        public CString getTIMFMT()
        {
            // The format is returned as a new CString, not the stored field.
            return new CString(timeFormat_);
        }

        /// <summary>
        /// Accessor method to retrieve the time separator.
        /// </summary>
        /// <returns>Time separator.</returns>
        public CString getTIMSEP()
        {
            return new CString(timeSeparator_);
        }

        /// <summary>
        /// Set the type of AS400 data type for the field description.
        /// </summary>
        /// <param name="dataType">AS400 type.</param>
        /// <exception cref="NullPointerException">If the dataType parameter is null.</exception>
        public void setDataType(AS400Text dataType)
        {
            if (dataType == null)
            {
                throw new NullPointerException("dataType");
            }
            // length_ is set from the new type on every call, so the field length always follows
            // the current data type.
            dataType_ = (AS400DataType)dataType;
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

        /// <summary>
        /// Set the TIMFMT value for the field.
        /// </summary>
        /// <param name="timeFormat">The time format.</param>
        /// <exception cref="NullPointerException">If the timeFormat parameter is null.</exception>
        public void setTIMFMT(CString timeFormat)
        {
            if (timeFormat == null)
            {
                throw new NullPointerException("timeFormat");
            }

            // Null is refused, but an empty string is accepted and means no TIMFMT keyword is
            // written.
            timeFormat_ = timeFormat;
        }

        /// <summary>
        /// Set the TIMSEP value for the field.
        /// </summary>
        /// <param name="timeSeparator">The time separator.</param>
        /// <exception cref="NullPointerException">If the timeSeparator parameter is null.</exception>
        public void setTIMSEP(CString timeSeparator)
        {
            if (timeSeparator == null)
            {
                throw new NullPointerException("timeSeparator");
            }

            // Null is refused, but an empty string is accepted and means no TIMSEP keyword is
            // written.
            timeSeparator_ = timeSeparator;
        }

    }
}
