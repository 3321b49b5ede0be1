using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace ixrinia.Designer
{
    /// <summary>
    /// The parameters of a DDM database connection string ("Name=Value;..."), as edited by the
    /// connection string dialog. Either a connection defined in the repository is named
    /// (Connection=), whose address, port, encryption, certificate check and CCSID then apply, or
    /// those are given here. The connection string holds the parameters that are set; the extended
    /// one also states encryption and certificate validation at their defaults. Parameters this
    /// class does not know are kept and written back after the known ones.
    /// </summary>
    public class ConnectionInfo : INotifyPropertyChanged
    {
        #region Parameter Names...

        public const string _ConnectionKey = "Connection";
        public const string _NetworkAddressKey = "Network Address";
        public const string _NetworkPortKey = "Network Port";
        public const string _UseEncryptionKey = "Use Encryption for Data";
        public const string _CertificateValidationKey = "Certificate Validation";
        public const string _UserIDKey = "User ID";
        public const string _PasswordKey = "Password";
        public const string _HostCCSIDKey = "Host CCSID";
        public const string _ModeKey = "Mode";
        public const string _IsolationLevelKey = "Isolation Level";
        public const string _ProcessBinaryAsCharacterKey = "Process Binary as Character";

        private static readonly string[] s_BaseKeys =
        {
            _ConnectionKey, _NetworkAddressKey, _NetworkPortKey, _UseEncryptionKey, _CertificateValidationKey,
            _UserIDKey, _PasswordKey, _HostCCSIDKey, _ModeKey, _IsolationLevelKey, _ProcessBinaryAsCharacterKey
        };

        #endregion

        #region Private Data...

        private readonly List<KeyValuePair<string, string>> _Parameters = new List<KeyValuePair<string, string>>();
        private bool _UseDefinedConnection;
        private string _Connection = "";
        private string _NetworkAddress = "";
        private int _NetworkPort;
        private bool _UseEncryption;
        private DataLinkCertificate _Certificate = DataLinkCertificate.Validate;
        private string _UserID = "";
        private string _Password = "";
        private int _HostCCSID;

        #endregion

        /// <summary>
        /// Initializes an instance from a connection string; null or empty gives the defaults.
        /// </summary>
        public ConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The value of a parameter as parsed from the last connection string set, or null when it
        /// was not given. Names compare without regard to case.
        /// </summary>
        public string this[string key]
        {
            get
            {
                foreach (var parameter in _Parameters)
                    if (string.Equals(parameter.Key, key, StringComparison.OrdinalIgnoreCase))
                        return parameter.Value;
                return null;
            }
        }

        /// <summary>
        /// Setting parses the string and resets every property from it.
        /// </summary>
        public string ConnectionString
        {
            get { return BuildConnectionString(false); }
            set
            {
                _Parameters.Clear();
                foreach (string segment in (value ?? "").Split(';'))
                {
                    int equals = segment.IndexOf('=');
                    if (equals <= 0)
                        continue;
                    string key = segment.Substring(0, equals).Trim();
                    if (key.Length > 0 && this[key] == null)
                        _Parameters.Add(new KeyValuePair<string, string>(key, segment.Substring(equals + 1).Trim()));
                }
                BuildFromConnectionParameters();
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Builds the connection string or, with bExtended, the extended one.
        /// </summary>
        protected string BuildConnectionString(bool bExtended)
        {
            var str = new StringBuilder();
            BuildConnectionString(str, bExtended);
            return str.ToString();
        }

        /// <summary>
        /// Writes the known parameters that are set, each as "Name=Value;", then the unknown ones
        /// as they were given.
        /// </summary>
        protected virtual void BuildConnectionString(StringBuilder str, bool bExtended)
        {
            if (UseDefinedConnection)
            {
                Append(str, _ConnectionKey, Connection);
            }
            else
            {
                Append(str, _NetworkAddressKey, NetworkAddress);
                if (NetworkPort > 0)
                    Append(str, _NetworkPortKey, NetworkPort.ToString());
                if (UseEncryption || bExtended)
                    Append(str, _UseEncryptionKey, UseEncryption ? "True" : "False");
                if (Certificate != DataLinkCertificate.Validate || bExtended)
                    Append(str, _CertificateValidationKey, Certificate.ToString());
                if (HostCCSID > 0)
                    Append(str, _HostCCSIDKey, HostCCSID.ToString());
            }
            Append(str, _UserIDKey, UserID);
            Append(str, _PasswordKey, Password);

            foreach (var parameter in _Parameters)
                if (Array.FindIndex(s_BaseKeys, key => string.Equals(key, parameter.Key, StringComparison.OrdinalIgnoreCase)) < 0)
                    Append(str, parameter.Key, parameter.Value);
        }

        private static void Append(StringBuilder str, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            str.Append(key);
            str.Append("=");
            str.Append(value);
            str.Append(";");
        }

        /// <summary>
        /// Sets the properties from the parsed parameters; a missing or unreadable value gives
        /// the default (no port or CCSID, no encryption, certificate validated).
        /// </summary>
        protected virtual void BuildFromConnectionParameters()
        {
            _Connection = this[_ConnectionKey] ?? "";
            _UseDefinedConnection = _Connection.Length > 0;
            _NetworkAddress = this[_NetworkAddressKey] ?? "";
            _NetworkPort = int.TryParse(this[_NetworkPortKey], out int port) && port > 0 && port <= 65535 ? port : 0;
            string encryption = this[_UseEncryptionKey];
            _UseEncryption = string.Equals(encryption, "True", StringComparison.OrdinalIgnoreCase) || encryption == "1";
            _Certificate = Enum.TryParse(this[_CertificateValidationKey], true, out DataLinkCertificate certificate) && Enum.IsDefined(typeof(DataLinkCertificate), certificate)
                ? certificate : DataLinkCertificate.Validate;
            _UserID = this[_UserIDKey] ?? "";
            _Password = this[_PasswordKey] ?? "";
            _HostCCSID = int.TryParse(this[_HostCCSIDKey], out int ccsid) && ccsid > 0 ? ccsid : 0;
        }

        #region Properties...

        /// <summary>
        /// True when a connection defined in the repository is named; false when the address and
        /// the other host parameters are given here.
        /// </summary>
        public bool UseDefinedConnection
        {
            get { return _UseDefinedConnection; }
            set { _UseDefinedConnection = value; OnPropertyChanged("UseDefinedConnection"); OnPropertyChanged("UseSpecifiedConnection"); OnPropertyChanged("ConnectionString"); }
        }

        /// <summary>
        /// The other choice of the dialog: the host parameters are given here.
        /// </summary>
        public bool UseSpecifiedConnection
        {
            get { return !UseDefinedConnection; }
            set { UseDefinedConnection = !value; OnPropertyChanged("UseSpecifiedConnection"); }
        }

        /// <summary>
        /// Name of the connection defined in the repository.
        /// </summary>
        public string Connection
        {
            get { return _Connection; }
            set { _Connection = value ?? ""; OnPropertyChanged("Connection"); OnPropertyChanged("ConnectionString"); }
        }

        public string NetworkAddress
        {
            get { return _NetworkAddress; }
            set { _NetworkAddress = value ?? ""; OnPropertyChanged("NetworkAddress"); OnPropertyChanged("ConnectionString"); }
        }

        /// <summary>
        /// The DRDA port; 0 leaves it to the host's default.
        /// </summary>
        public int NetworkPort
        {
            get { return _NetworkPort; }
            set { _NetworkPort = value; OnPropertyChanged("NetworkPort"); OnPropertyChanged("ConnectionString"); }
        }

        public bool UseEncryption
        {
            get { return _UseEncryption; }
            set { _UseEncryption = value; OnPropertyChanged("UseEncryption"); OnPropertyChanged("ConnectionString"); }
        }

        public DataLinkCertificate Certificate
        {
            get { return _Certificate; }
            set { _Certificate = value; OnPropertyChanged("Certificate"); OnPropertyChanged("ConnectionString"); }
        }

        public string UserID
        {
            get { return _UserID; }
            set { _UserID = value ?? ""; OnPropertyChanged("UserID"); OnPropertyChanged("ConnectionString"); }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value ?? ""; OnPropertyChanged("Password"); OnPropertyChanged("ConnectionString"); }
        }

        /// <summary>
        /// The host's CCSID; 0 leaves it to the host's default.
        /// </summary>
        public int HostCCSID
        {
            get { return _HostCCSID; }
            set { _HostCCSID = value; OnPropertyChanged("HostCCSID"); OnPropertyChanged("ConnectionString"); }
        }

        #endregion
    }
}
