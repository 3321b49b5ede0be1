/*
 * Parses and builds paths to QSYS objects. The path constructor upper-cases the text, strips the
 * prefix, treats a leading LIB step as the library (QSYS otherwise), then reads an object step
 * and, for a FILE, an optional MBR step, turning %NAME% values into *NAME. The part constructor
 * takes library, object and type directly. Both constructors end in check, which enforces the name
 * length limits, and getPath rebuilds the text from the parts by the reverse rules.
 */
namespace as400recio
{
	/// <summary>
	/// An integrated file system path to an object in the QSYS library file system, such as
	/// "/QSYS.LIB/MYLIB.LIB/MYFILE.FILE" or ".../MYFILE.FILE/MYMBR.MBR". Special values are written
	/// "%LIBL%", "%FILE%", "%FIRST%" and so on in a path and "*LIBL", "*FILE", "*FIRST" in the
	/// parts. An object directly in QSYS has no library step. Names are made upper case.
	/// </summary>
	public class QSYSObjectPathName : Object
	{
		private const string PREFIX = "/QSYS.LIB/";

		private CString libraryName_ = new CString();
		private CString objectName_ = new CString();
		private CString memberName_ = new CString();
		private CString objectType_ = new CString();

		public QSYSObjectPathName(CString path)
		{
			// Upper-casing before the prefix test makes the prefix match case-insensitive, and
			// every name taken from the text is stored upper case.
			string text = path.c_str().ToUpperInvariant();
			if (!text.StartsWith(PREFIX, System.StringComparison.Ordinal))
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.QSYS_PREFIX_MISSING);
			}
			// Trailing slashes are trimmed so that ".../MYFILE.FILE/" does not produce an empty
			// last part.
			string[] parts = text.Substring(PREFIX.Length).TrimEnd('/').Split('/');
			int index = 0;
			libraryName_ = new CString("QSYS");
			// The first part counts as a library only when another part follows, so
			// "/QSYS.LIB/QGPL.LIB" is the object QGPL of type LIB in library QSYS.
			if (parts.Length > 1 && split(parts[0], path, out string library) == "LIB")
			{
				libraryName_ = fromPathValue(library);
				index = 1;
			}
			// After the library step, one part (the object) or two parts (a file and its member)
			// must remain.
			if (parts.Length - index < 1 || parts.Length - index > 2)
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.QSYS_SYNTAX_NOT_VALID);
			}
			objectType_ = new CString(split(parts[index], path, out string name));
			objectName_ = fromPathValue(name);
			if (parts.Length - index == 2)
			{
				// For "MYFILE.FILE/MYMBR.MBR", the object is MYFILE, the member is MYMBR and the
				// type becomes MBR; a second part under any other type is rejected.
				if (!objectType_.Equals("FILE") || split(parts[index + 1], path, out string member) != "MBR")
				{
					throw new IllegalPathNameException(path, IllegalPathNameException.MEMBER_WITHOUT_FILE);
				}
				memberName_ = fromPathValue(member);
				objectType_ = new CString("MBR");
			}
			check(path);
		}

		public QSYSObjectPathName(CString library, CString name, CString type)
		{
			// Validation runs against the built path, so any exception reports the text that
			// getPath would produce.
			libraryName_ = library.Trim().MakeUpper();
			objectName_ = name.Trim().MakeUpper();
			objectType_ = type.Trim().MakeUpper();
			check(getPath());
		}

		public CString getLibraryName()
		{
			return new CString(libraryName_);
		}

		public CString getObjectName()
		{
			return new CString(objectName_);
		}

		public CString getMemberName()
		{
			return new CString(memberName_);
		}

		public CString getObjectType()
		{
			return new CString(objectType_);
		}

		public CString getPath()
		{
			string path = PREFIX;
			// The QSYS library is left out, matching the parser, which assumes QSYS when no LIB
			// step is given.
			if (!libraryName_.Equals("QSYS"))
			{
				path += toPathValue(libraryName_) + ".LIB/";
			}
			if (objectType_.Equals("MBR"))
			{
				return new CString(path + toPathValue(objectName_) + ".FILE/" + toPathValue(memberName_) + ".MBR");
			}
			return new CString(path + toPathValue(objectName_) + "." + objectType_.c_str());
		}

		/// <summary>
		/// Splits "NAME.TYPE" and returns the type.
		/// </summary>
		private static string split(string part, CString path, out string name)
		{
			int dot = part.LastIndexOf('.');
			// Rejects a part with no dot, a part that starts with the dot (empty name), and a part
			// that ends with it (empty type); LastIndexOf keeps earlier dots in the name.
			if (dot <= 0 || dot == part.Length - 1)
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.QSYS_SYNTAX_NOT_VALID);
			}
			name = part.Substring(0, dot);
			return part.Substring(dot + 1);
		}

		private static CString fromPathValue(string name)
		{
			// "%LIBL%" becomes "*LIBL"; "%%" is too short to convert and stays as it is.
			return new CString(name.Length > 2 && name[0] == '%' && name[name.Length - 1] == '%' ? "*" + name.Substring(1, name.Length - 2) : name);
		}

		private static string toPathValue(CString name)
		{
			string text = name.c_str();
			return text.StartsWith("*", System.StringComparison.Ordinal) ? "%" + text.Substring(1) + "%" : text;
		}

		private void check(CString path)
		{
			// Library and object names must be 1 to 10 characters, a member at most 10 (empty when
			// there is none), and a type 1 to 6.
			if (libraryName_.GetLength() == 0 || libraryName_.GetLength() > 10)
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.LIBRARY_LENGTH_NOT_VALID);
			}
			if (objectName_.GetLength() == 0 || objectName_.GetLength() > 10)
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.OBJECT_LENGTH_NOT_VALID);
			}
			if (memberName_.GetLength() > 10)
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.MEMBER_LENGTH_NOT_VALID);
			}
			if (objectType_.GetLength() == 0 || objectType_.GetLength() > 6)
			{
				throw new IllegalPathNameException(path, IllegalPathNameException.TYPE_LENGTH_NOT_VALID);
			}
		}
	}
}
