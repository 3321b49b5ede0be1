using System;

namespace as400recio
{
    //This class is the parent class of all fields that are variable length fields.
    public class VariableLengthFieldDescription : FieldDescription
    {
        /// <summary>
        /// variableLength_ is reset to 0 whenever the field is marked as not variable length.
        /// </summary>
        protected int variableLength_; //The variable length.
        protected bool isVariableLength_; //Boolean indicating whether or not the field is a varied length field.
        protected CString ccsid_ = new CString(); //The CCSID value.

        /// <summary>
        /// The default constructor for an instance of a VariableLengthFieldDescription.
        /// </summary>
        public VariableLengthFieldDescription()
        {
            // A new description is fixed length with a length of 0.
            variableLength_ = 0;
            isVariableLength_ = false;
        }
        /// <summary>
        /// This constructor creates a VariableLengthFieldDescription object with the given parameters.
        /// </summary>
        /// <param name="dataType"> The AS400 data type of the field. </param>
        /// <param name="name">Name of the field description.</param>
        public VariableLengthFieldDescription(AS400DataType dataType, CString name)
        : base(dataType, name)
        {
            variableLength_ = 0;
            isVariableLength_ = false;
        }

        /// <summary>
        /// This constructor creates a VariableLengthFieldDescription object with the given parameters.
        /// </summary>
        /// <param name="dataType">The AS400 data type of the field.</param>
        /// <param name="name">Name of the field description.</param>
        /// <param name="ddsName">DDS name of the field description.</param>
        public VariableLengthFieldDescription(AS400DataType dataType, CString name, CString ddsName)
        : base(dataType, name, ddsName)
        {
            variableLength_ = 0;
            isVariableLength_ = false;
        }

        /// <summary>
        /// Accessor method to retrieve the varied length of the field.
        /// (Some field types (i.e. A, H, O) can have their lengths varied.
        /// </summary>
        /// <returns>The varied length of the field.</returns>
        public int getVARLEN()
        {
            return (variableLength_);
        }

        /// <summary>
        /// Accessor method to retrieve the Boolean indicating whether this field has
        /// a variable length.
        /// </summary>
        /// <returns>Whether the field has a variable length.</returns>
        public bool isVariableLength()
        {
            return (isVariableLength_);
        }

        /// <summary>
        /// Performs any necessary preparations for setting the ccsid.  Needs to be
        /// overridden by classes to validate whether or not ccsid can be set for the
        /// object.
        /// </summary>
        /// <param name="ccsid">ccsid value.</param>
        /// <exception cref="NullPointerException">If the ccsid parameter is null.</exception>
        public virtual void setCCSID(CString ccsid)
        {
            if (ccsid == null)
            {
                throw new NullPointerException("ccsid");
            }

            // Null is refused, but an empty CCSID is stored as given.
            ccsid_ = ccsid;
        }

        /// <summary>
        /// Return the CCSID for the field description.
        /// </summary>
        /// <returns>The CCSID value.</returns>
        public virtual CString getCCSID()
        {
            // The CCSID is returned as a new CString, not the stored field.
            return new CString(ccsid_);
        }

        /// <summary>
        /// Set the field's default value.
        /// </summary>
        /// <param name="defaultValue">Default value.</param>
        /// <exception cref="NullPointerException">If the defaultValue parameter is null.</exception>
        public virtual void setDFT(CString defaultValue)
        {
            if (defaultValue == null)
            {
                throw new NullPointerException("defaultValue");
            }

            // Null is refused; any other value replaces the previous default.
            defaultValue_ = defaultValue;
        }

        /// <summary>
        /// Set the field description as variable length (or not).
        /// </summary>
        /// <param name="value">Variable length or not.</param>
        public virtual void setVariableLength(Boolean value)
        {
            isVariableLength_ = value;
            // Turning the flag off also clears the length. Turning it on keeps whatever length was
            // set before.
            if (!value)
            {
                variableLength_ = 0;
            }
        }

        /// <summary>
        /// Set the field's variable length.
        /// </summary>
        /// <param name="varLen">The variable length value.</param>
        /// <exception cref="ExtendedIllegalArgumentException">If the varLen is less than 0.</exception>
        public virtual void setVARLEN(int varLen)
        {
            // Zero is accepted. For example, setVARLEN(0) still marks the field as variable
            // length.
            if (varLen < 0)
            {
                throw new ExtendedIllegalArgumentException("varLen (" + Integer.toString(varLen) + ")", 2);
            }

            variableLength_ = varLen;
            // Setting a length always marks the field as variable length.
            isVariableLength_ = true;
        }

    }
}
