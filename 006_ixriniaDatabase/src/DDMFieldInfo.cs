/*
 * Describes one field of a file, and AS400FileInfo.pFieldInfo holds an array of them. Several
 * values sit beside a bool with a matching name, such as bPrecision with iPrecision or bCCSID with
 * pszCCSID. The DBFI_HAS and DBFI_ codes in DatabaseConstants pair up in the same way.
 */
namespace ixrinia.Database
{
    public struct DDMFieldInfo
    {
        public string pszName;

        public string pszTitle;

        public string pszAlias;

        public string pszColumnHeading;

        public string pszDDSName;

        public int iLen;

        public bool bVarLen;

        public int iVarLen;

        public char cType;

        public string pszReferencedField;

        public bool bNullable;

        public bool bKeyField;

        public bool bPrecision;

        public int iPrecision;

        public bool bScale;

        public int iScale;

        public bool bFormat;

        public string pszFormat;

        public string pszSeparator;

        public bool bCCSID;

        public string pszCCSID;

        public string pszFormatString;

        public string pszInitValue;
    }
}
