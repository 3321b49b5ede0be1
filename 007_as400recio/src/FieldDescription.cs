/*
 * Holds the description of one field of a logical file: its data type, program name, upper-case
 * DDS name, byte length and optional DDS keywords. Constructors take the length from the data
 * type's getByteLength and either derive the DDS name or validate it. Setters check and replace
 * single settings. getFieldFunctions joins the keywords that are set into one text, and subclasses
 * override getDDSDescription to build a full DDS line from these protected fields. Dispose also
 * disposes the data type and the default value, so neither should be used after the description is
 * disposed.
 */
using ixrinia.Communications;

namespace as400recio
{
	//
	//*************************************************
	//class for defining a field in a logical file
	//*************************************************
	//
	public class FieldDescription : Object
	{
		protected CString alias_ = new CString();

		protected bool allowNull_;

		protected CString columnHeading_ = new CString();

		protected CString ddsName_ = new CString();

		protected AS400DataType dataType_;

		/// <summary>
		/// Null means no default; every constructor starts it at null, and only subclass setters
		/// fill it.
		/// </summary>
		protected CObject defaultValue_;

		protected int length_;

		protected CStringArray keyFieldFunctions_ = new CStringArray();

		protected CString name_ = new CString();
		protected CString refFld_ = new CString();

		protected CString text_ = new CString();

		//
		//----------------------------------------------------
		// Protected functions
		//----------------------------------------------------
		//
		protected FieldDescription()
		{
			allowNull_ = false;
			defaultValue_ = null;
		}

		protected FieldDescription(AS400DataType dataType, CString name)
		{
			allowNull_ = false;
			dataType_ = dataType;
			name_ = name;
			defaultValue_ = null;
			// The DDS name is the name cut to its first 10 characters and upper-cased, so
			// "customerNumber" becomes "CUSTOMERNU".
			ddsName_ = new CString((name.GetLength() > 10 ? name.Left(10) : name).MakeUpper());
			length_ = dataType.getByteLength();
		}

		protected FieldDescription(AS400DataType dataType, string name)
		{
			allowNull_ = false;
			dataType_ = dataType;
			name_ = new CString( name );
			defaultValue_ = null;
			ddsName_ = new CString( ( name_.GetLength() > 10 ? name_.Left(10)
				: new CString( name ) 
				).MakeUpper());
			length_ = dataType.getByteLength();
		}

		protected FieldDescription(AS400DataType dataType, CString name, CString ddsName)
		{
			allowNull_ = false;
			dataType_ = dataType;
			name_ = name;
			// Unlike the two-argument constructors, an explicit DDS name longer than 10 characters
			// is rejected with LENGTH_NOT_VALID instead of being cut.
			ddsName_ = ddsName.MakeUpper();
			defaultValue_ = null;
			CString temp = new CString();
			if (ddsName.GetLength() > 10)
			{
				throw new ExtendedIllegalArgumentException(new CString("ddsName"), ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}

			length_ = dataType.getByteLength();
		}

		protected FieldDescription(AS400DataType dataType, string name, string ddsName)
		{
			allowNull_ = false;
			dataType_ = dataType;
			name_ = new CString( name );
			ddsName_ =new CString( ddsName ).MakeUpper();
			defaultValue_ = null;
			CString temp = new CString();
			if (ddsName_.GetLength() > 10)
			{
				throw new ExtendedIllegalArgumentException(new CString("ddsName"), ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}

			length_ = dataType.getByteLength();
		}

		/// <summary>
		/// The data type and the default are disposed before the base, and each is first checked
		/// for null because either may never have been set.
		/// </summary>
		public override void Dispose()
		{
			if (dataType_ != null) 	
			 dataType_.Dispose();
			if (defaultValue_ != null)
			 defaultValue_.Dispose();
			base.Dispose();
		}
		
		//
		//----------------------------------------------------
		// Public functions
		//----------------------------------------------------
		//

		public CString getALIAS()
		{
			return new CString( alias_ );
		}

		public bool getALWNULL()
		{
			return allowNull_;
		}

		public CString getCOLHDG()
		{
			return new CString( columnHeading_ );
		}

		public AS400DataType getDataType()
		{
			return dataType_;
		}

		public CObject getDFT()
		{
			return defaultValue_;
		}

		public CString getDDSName()
		{
			return new CString( ddsName_ );
		}

		/// <summary>
		/// Keywords come in a fixed order: ALIAS, ALWNULL, COLHDG, REFFLD, TEXT. Each keyword ends
		/// with a space, so the keywords stay separated.
		/// </summary>
		public CString getFieldFunctions()
		{
			CString fieldFunctions = new CString();

			// A keyword is added only when its value is non-empty. For example, alias "CUSTNO"
			// with allowNull true gives "ALIAS(CUSTNO) ALWNULL ".
			if (alias_.Compare("") != 0)
				fieldFunctions = fieldFunctions + "ALIAS(" + alias_ + ") ";
			if (allowNull_)
				fieldFunctions = fieldFunctions + "ALWNULL ";
			if (columnHeading_.Compare("") != 0)
				fieldFunctions = fieldFunctions + "COLHDG(" + columnHeading_ + ") ";
			if (refFld_.Compare("") != 0)
				fieldFunctions = fieldFunctions + "REFFLD(" + refFld_ + ") ";
			if (text_.Compare("") != 0)
				fieldFunctions = fieldFunctions + "TEXT(" + text_ + ") ";
			return new CString(fieldFunctions);
		}

		public CString getFieldName()
		{
			return new CString( name_ );
		}

		public CStringArray getKeyFieldFunctions()
		{
			// The field's own array is returned, not a new one, so changes made through it alter
			// this description.
			return keyFieldFunctions_;
		}

		public int getLength()
		{
			return length_;
		}

		public CString getREFFLD()
		{
			return new CString( refFld_ );
		}

		public CString getTEXT()
		{
			return new CString( text_ );
		}

		/// <summary>
		/// The base class has no DDS line of its own and returns an empty text; subclasses such as
		/// FloatFieldDescription supply the real layout.
		/// </summary>
		public virtual CString getDDSDescription()
		{
			return new CString("");
		}

		public void setALIAS(CString alias)
		{
			alias_ = alias;
		}

		public void setALWNULL(bool allowNull)
		{
			allowNull_ = allowNull;
		}

		public void setCOLHDG(CString colHdg)
		{
			columnHeading_ = colHdg;
		}

		public void setDDSName(CString ddsName)
		{
			// The same 10-character limit as the constructors applies here; an 11-character name
			// throws and leaves ddsName_ unchanged.
			if (ddsName.GetLength() > 10)
			{
				throw new ExtendedIllegalArgumentException(new CString("ddsName"), ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}

			ddsName_ = ddsName.MakeUpper();
		}


		public void setFieldName(CString fieldName)
		{
			name_ = fieldName;
		}


		public void setKeyFieldFunctions(CStringArray keyFunctions)
		{
			if (keyFunctions.GetSize() == 0)
			{
				// An empty array is rejected before anything is stored, so the previous key
				// functions stay in place.
				throw new ExtendedIllegalArgumentException(new CString("keyFunctions"), ExtendedIllegalArgumentException.LENGTH_NOT_VALID);
			}

			keyFieldFunctions_.Copy(keyFunctions);
		}


		public void setREFFLD(CString refFld)
		{
			refFld_ = refFld;
		}


		public void setTEXT(CString text)
		{
			// At most 50 characters are accepted; exactly 50 passes, and 51 throws without
			// changing text_.
			if (text.GetLength() > 50)
			{
				throw new ExtendedIllegalArgumentException(new CString("text"), ExtendedIllegalArgumentException.LENGTH_NOT_VALID);

			}

			text_ = text;
		}

		public virtual void setDataType(AS400DataType dataType)
		{
			if (dataType == null)
			{
				// Only the type reference is replaced, and length_ is not recomputed, so the
				// length from the old type remains.
				throw new NullPointerException("dataType is null");
			}
			
			dataType_ = dataType;
		}
	}
}
