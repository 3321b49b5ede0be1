using System.Text;

namespace ixrinia.Designer
{
    /// <summary>
    /// Encapsulates the rule set for building a connection string. Adds
    /// open mode, lock type, isolation level and binary handling to the
    /// parameters maintained by the base class.
    /// </summary>
    public class DataLink : ConnectionInfo
    {
        #region Private Data...

        private string _ExtendedConnectionString;
        private DataLinkOpenType _OpenType;
        private DataLinkLockType _LockType;
        private DataLinkIsolationLevel _IsolationLevel;
        private bool _BinaryAsCharacter;

        #endregion

        /// <summary>
        /// Constructor - Initializes an instance from a string containing
        /// conection info in the form of a connection string.
        /// </summary>
        /// <param name="connectionString">Connection string to use initially.</param>
        public DataLink(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// When building connection string, builds the 'base' portion.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="bExtended"></param>
        protected override void BuildConnectionString(StringBuilder str, bool bExtended)
        {
            base.BuildConnectionString(str, bExtended);

            // Mode is written only when it differs from Read|ShareDenyNone, the values the parser
            // falls back to when Mode is absent, so reading back the built string gives the same
            // settings.
            if (OpenType != DataLinkOpenType.Read || LockType != DataLinkLockType.ShareDenyNone)
            {
                str.Append("Mode=");
                // Enum ToString yields the member name, which is the exact text the parser
                // compares against, e.g. "ReadWrite|ShareExclusive".
                str.Append(OpenType.ToString());
                str.Append("|");
                str.Append(LockType.ToString());
                str.Append(";");
            }

            // ReadCommitted is omitted because the parser maps a missing or unknown isolation
            // level to ReadCommitted.
            if (IsolationLevel != DataLinkIsolationLevel.ReadCommitted)
            {
                str.Append("Isolation Level=");
                str.Append(IsolationLevel.ToString());
                str.Append(";");
            }

            if (BinaryAsCharacter == true)
            {
                // Appended last, and only when true, because the parser treats anything other than
                // "True" as false.
                str.Append("Process Binary as Character=True");
            }
        }

        /// <summary>
        /// When building down parameters, initializes 'base' portion.
        /// </summary>
        protected override void BuildFromConnectionParameters()
        {
            // The base class fills the parameter table first; the lookups below read from it.
            base.BuildFromConnectionParameters();
            string szTmp;
            int isep;
            string first;
            string second;

            szTmp = this[ConnectionInfo._ModeKey];
            // A null or empty Mode leaves OpenType and LockType at their current values.
            if ((szTmp != null) && (szTmp.Length > 0))
            {
                isep = szTmp.IndexOf("|");
                // Without a "|" separator neither field is touched, so a partial Mode such as
                // "Write" is ignored.
                if (isep != -1)
                {
                    first = szTmp.Substring(0, isep);
                    second = szTmp.Substring(isep + 1);

                    // Any unrecognised open text, including an empty part, falls back to Read.
                    if (first == "ReadWrite")
                        OpenType = DataLinkOpenType.ReadWrite;
                    else if (first == "Write")
                        OpenType = DataLinkOpenType.Write;
                    else
                        OpenType = DataLinkOpenType.Read;

                    // Any unrecognised lock text falls back to ShareDenyNone.
                    if (second == "ShareDenyRead")
                        LockType = DataLinkLockType.ShareDenyRead;
                    else if (second == "ShareDenyWrite")
                        LockType = DataLinkLockType.ShareDenyWrite;
                    else if (second == "ShareExclusive")
                        LockType = DataLinkLockType.ShareExclusive;
                    else
                        LockType = DataLinkLockType.ShareDenyNone;
                }
            }

            szTmp = this[ConnectionInfo._IsolationLevelKey];

            // Comparisons are exact and case-sensitive; a null, missing or unknown value becomes
            // ReadCommitted.
            if (szTmp == "None")
                IsolationLevel = DataLinkIsolationLevel.None;
            else if (szTmp == "ReadUncommitted")
                IsolationLevel = DataLinkIsolationLevel.ReadUncommitted;
            else if (szTmp == "RepeatableRead")
                IsolationLevel = DataLinkIsolationLevel.RepeatableRead;
            else
                IsolationLevel = DataLinkIsolationLevel.ReadCommitted;

            szTmp = this[ConnectionInfo._ProcessBinaryAsCharacterKey];
            // Only the exact text "True" enables this; "true" or "1" give false.
            if (szTmp == "True")
                BinaryAsCharacter = true;
            else
                BinaryAsCharacter = false;
         
            // Rebuilt after every property above is assigned, so the extended string reflects the
            // parsed values. Each assignment above also raises its own change notification.
            _ExtendedConnectionString = BuildConnectionString(true);
        }

        /// <summary>
        /// Holds the extended connection string. 
        /// </summary>
        public string ExtendedConnectionString
        {
            get { return _ExtendedConnectionString; }
            set
            {
                // A null assignment is stored as an empty string, so a value set here is never
                // null.
                _ExtendedConnectionString = (null == value) ? "" : value;
                OnPropertyChanged("ExtendedConnectionString");
            }
        }

        /// <summary>
        /// Property to get/set open type.
        /// </summary>
        public DataLinkOpenType OpenType
        {
            get { return _OpenType; }
            set
            {
                _OpenType = value;
                OnPropertyChanged("OpenType");
            }
        }

        /// <summary>
        /// Property to get/set lock type.
        /// </summary>
        public DataLinkLockType LockType
        {
            get { return _LockType; }
            set
            {
                _LockType = value;
                OnPropertyChanged("LockType");
            }
        }

        /// <summary>
        /// Property to get/set isolation level.
        /// </summary>
        public DataLinkIsolationLevel IsolationLevel
        {
            get { return _IsolationLevel; }
            set
            {
                _IsolationLevel = value;
                OnPropertyChanged("IsolationLevel");
            }
        }

        /// <summary>
        /// Property to get/set whether binary data is processed as character data.
        /// </summary>
        public bool BinaryAsCharacter
        {
            get { return _BinaryAsCharacter; }
            set
            {
                _BinaryAsCharacter = value;
                OnPropertyChanged("BinaryAsCharacter");
            }
        }
    }
}
