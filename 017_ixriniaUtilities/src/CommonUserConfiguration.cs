/*
 * Stores the sign-on user name and password in the user section of the registry through an
 * IRegistry, and caches each value after its first successful read. Getters read the registry only
 * while their cache is null. Setters write the value, delete that one value, or delete the whole
 * Sign On key when the name and password are both blank; they then update the cache and raise
 * PropertyChanged. The password is stored encoded through Crypt and decoded on read. Credentials
 * reads and writes both properties together, name first.
 */
using System;
using System.ComponentModel;

namespace ixrinia.Utilities
{
    public class CommonUserConfiguration : ICommonUserConfiguration, INotifyPropertyChanged
    {
        #region Registry constants

        // User
        private const string REGKEY_SIGNON = "Software\\ixrinia\\newlook\\11.1\\Sign On";

        private const string REGVAL_USERNAME = "Username";
        private const string REGVAL_PASSWORD = "Password";

        #endregion // Registry constant

        #region Properties

        /// <summary>
        /// Registry backend supplied by the constructor; every read, write and delete in this class
        /// goes through it.
        /// </summary>
        private IRegistry Registry { get; set; }

        /// <summary>
        /// Null means not yet loaded. A failed read leaves it null, so the next get tries the
        /// registry again.
        /// </summary>
        private string CachedUsername { get; set; }
        private string CachedPassword { get; set; }

        #endregion // Properties

        public CommonUserConfiguration(IRegistry registry)
        {
            Registry = registry;
        }

        // User
        public string SignonUsername
        {
            get
            {
                object retVal;
                // Once anything, even an empty string, is cached, the registry is not read again;
                // only the setter changes the cache after that.
                if (CachedUsername == null && Registry.TryGetValue(RegistrySection.User, REGKEY_SIGNON, REGVAL_USERNAME, RegistryType.String, out retVal))
                {
                    CachedUsername = (string)retVal;
                }

                return CachedUsername;
            }
            set
            {
                // When the new name and the stored password are both blank, the whole Sign On key
                // is deleted and no single value is written. The password is read through
                // SignonPassword, so a stored one is loaded before the check.
                if (!RemoveSignOnRegistryKeyIfEmpty(value, SignonPassword))
                {
                    // Reached only when at least one of the two values is non-blank, so just the
                    // user name value is removed and the key keeps the password.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        Registry.DeleteValue(RegistrySection.User, REGKEY_SIGNON, REGVAL_USERNAME);
                    }
                    else
                    {
                        Registry.SetValue(RegistrySection.User, REGKEY_SIGNON, REGVAL_USERNAME, RegistryType.String, value, RegistryOption.CreateAlways);
                    }
                }
                // The cache takes the raw value even when the key or value was deleted, so the
                // next get returns it without a registry read.
                CachedUsername = value;

                OnPropertyChanged("SignonUsername");
            }
        }

        public string SignonPassword
        {
            get
            {
                object retVal;
                if (CachedPassword == null && Registry.TryGetValue(RegistrySection.User, REGKEY_SIGNON, REGVAL_PASSWORD, RegistryType.String, out retVal))
                {
                    string signOnPassword = (string)retVal;
                    signOnPassword = signOnPassword.TrimEnd(' ');
                    string returnValue = string.Empty;
                    // Stored text under 40 characters after trimming trailing spaces counts as no
                    // password. The empty string is cached, so the registry is not retried; for
                    // example, 39 characters gives "".
                    if (signOnPassword.Length >= 40)
                    {
                        // The variable is passed by reference, and its content after the call
                        // becomes the cached password.
                        Crypt.DecodePassword(ref signOnPassword);
                        returnValue = signOnPassword;                        
                    }
                    CachedPassword = returnValue;
                }

                return CachedPassword;
            }
            set
            {
                // Reading SignonUsername here may first load the name from the registry, so the
                // blank check sees the stored name and not just an empty cache.
                if (!RemoveSignOnRegistryKeyIfEmpty(SignonUsername, value))
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        Registry.DeleteValue(RegistrySection.User, REGKEY_SIGNON, REGVAL_PASSWORD);
                    }
                    else
                    {
                        // Only the local copy is encoded; value is not passed by reference, so the
                        // plain text is what gets cached below.
                        string encodedPassword = value;
                        Crypt.EncodePassword(ref encodedPassword);
                        Registry.SetValue(RegistrySection.User, REGKEY_SIGNON, REGVAL_PASSWORD, RegistryType.String, encodedPassword, RegistryOption.CreateAlways);
                    }
                }
                CachedPassword = value;

                OnPropertyChanged("SignonPassword");
            }
        }

        public Credentials Credentials
        {
            get
            {
                return new Credentials(SignonUsername, SignonPassword);
            }
            set
            {
                // The name is set first, so the password setter's blank check sees the new name.
                // Setting both to blank therefore ends with the Sign On key deleted, whatever was
                // stored. Each setter raises its own PropertyChanged.
                SignonUsername = value.Username;
                SignonPassword = value.Password;
            }
        }

        // User
        private bool RemoveSignOnRegistryKeyIfEmpty(string username, string password)
        {
            // Whitespace counts as blank; for example, ("  ", null) deletes the key and returns
            // true, so the caller writes nothing.
            if (string.IsNullOrWhiteSpace(username) && string.IsNullOrWhiteSpace(password))
            {
                Registry.DeleteKey(RegistrySection.User, REGKEY_SIGNON);
                return true;
            }
            return false;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion
    }
}
