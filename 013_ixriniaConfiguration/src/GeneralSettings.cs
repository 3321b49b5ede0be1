/*
 * Holds the general repository, SmartFrame URL and label settings, with change notification from
 * ObservableObject and validation through IDataValidator. Rooted repository and URL paths are
 * stored in relative form via DataPathResolver.AbsoluteToRelative. The read-only RepositoryShared,
 * RepositoryUser and SmartFrameURL properties resolve them back to absolute paths. Setting either
 * stored repository also appends the path to the matching history list unless it is already there,
 * ignoring case. Errors checks the resolved repository paths on disk, and Validate reports the
 * result through ValidationOccurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    public class GeneralSettings : ObservableObject, IDataValidator, IGeneralSettings
    {
        #region Constructors
        /// <summary>
        /// The label strings and API key start null, while the repository strings, URL and history
        /// lists start empty so the path getters and UpdateHistory have non-null values to work on.
        /// </summary>
        public GeneralSettings()
        {
            m_SharedRepository = string.Empty;
            m_LocalRepository = string.Empty;
            m_LocalSidHistoryItems = new List<string>();
            m_SharedSidHistoryItems = new List<string>();
            m_StoredSmartFrameURL = string.Empty;
        }
        #endregion

        public override string ToString()
        {
            return "General";
        }

        #region Properties

        protected string m_IniDescription;
        public string LabelDescription
        {
            get { return m_IniDescription; }
            set { SetProperty(ref m_IniDescription, value); }
        }

        protected string m_IniIcon;
        public string LabelIcon
        {
            get { return m_IniIcon; }
            set { SetProperty(ref m_IniIcon, value); }
        }

        protected string m_SharedRepository;
        public string RepositoryShared
        {
            get
            {
                var path = m_SharedRepository;
                if (string.IsNullOrEmpty(path))
                    return string.Empty;

                // Rooted paths pass through unchanged; anything else, such as a path the setter
                // stored in relative form, is resolved with DataPathResolver.RelativeToAbsolute.
                return Path.IsPathRooted(path) ? path : DataPathResolver.RelativeToAbsolute(path);
            }
        }

        public string StoredRepositoryShared 
        {
            get { return NormalisePath(m_SharedRepository); }
            set 
            {
                // A rooted value is stored in relative form, but the history receives the value as
                // given (only separator-normalised), so history entries can differ from the stored
                // string.
                m_SharedRepository = Path.IsPathRooted(value) ? DataPathResolver.AbsoluteToRelative(value) : value;
                UpdateHistory(SharedSidHistoryItems, value);

                // Both the resolved and the stored view derive from the same field, so both
                // notifications are raised on every set.
                OnPropertyChanged("RepositoryShared");
                OnPropertyChanged("StoredRepositoryShared");
            }
        }

        protected string m_LocalRepository;
        public string RepositoryUser
        {
            get
            {
                var path = m_LocalRepository;
                if (string.IsNullOrEmpty(path))
                    return string.Empty;

                return Path.IsPathRooted(path) ? path : DataPathResolver.RelativeToAbsolute(path);
            }
        }

        public string StoredRepositoryUser
        {
            get { return NormalisePath(m_LocalRepository); }
            set
            {
                m_LocalRepository = Path.IsPathRooted(value) ? DataPathResolver.AbsoluteToRelative(value) : value;
                UpdateHistory(LocalSidHistoryItems, value);

                OnPropertyChanged("RepositoryUser");
                OnPropertyChanged("StoredRepositoryUser");
            }
        }

        /// <summary>
        /// Falls back to the options URL when none is stored; a non-empty result is passed through
        /// rooted-path resolution.
        /// </summary>
        public string SmartFrameURL
        {
            get
            {
                var url = StoredSmartFrameURL;
                // Example: with nothing stored and an options URL of "frames/home.htm", the
                // relative result is resolved to an absolute path below; a rooted stored URL is
                // returned unchanged.
                if (string.IsNullOrEmpty(url))
                {
                    var optionsUrl = OptionsSingleton.Options.SmartFrameURL;
                    if (!string.IsNullOrEmpty(optionsUrl))
                        url = optionsUrl;
                }

                if (!string.IsNullOrEmpty(url) && !Path.IsPathRooted(url))
                    url = DataPathResolver.RelativeToAbsolute(url);

                return url;
            }
        }

        protected string m_StoredSmartFrameURL;
        public string StoredSmartFrameURL
        {
            // An empty or null value is returned as is and skips NormalisePath, which would
            // otherwise call Replace on null.
            get { return string.IsNullOrEmpty(m_StoredSmartFrameURL) ? m_StoredSmartFrameURL : NormalisePath(m_StoredSmartFrameURL); }
            set
            {
                m_StoredSmartFrameURL = Path.IsPathRooted(value) ? DataPathResolver.AbsoluteToRelative(value) : value;
                OnPropertyChanged("SmartFrameURL");
                OnPropertyChanged("StoredSmartFrameURL");
            }
        }
        
        protected string m_GoogleMapsApiKey;
        public string GoogleMapsApiKey
        {
            get { return m_GoogleMapsApiKey; }
            set { SetProperty(ref m_GoogleMapsApiKey, value); }
        }

        protected List<string> m_LocalSidHistoryItems;
        public List<string> LocalSidHistoryItems
        {
            get { return m_LocalSidHistoryItems; }
            set
            {
                // The field is replaced by a normalised copy, so later changes to the caller's
                // list are not seen here; the getter hands out this live list, which UpdateHistory
                // appends to without raising a change notification.
                m_LocalSidHistoryItems = value.ConvertAll(NormalisePath);
                OnPropertyChanged("LocalSidHistoryItems");
            }
        }

        protected List<string> m_SharedSidHistoryItems;
        public List<string> SharedSidHistoryItems
        {
            get { return m_SharedSidHistoryItems; }
            set
            {
                m_SharedSidHistoryItems = value.ConvertAll(NormalisePath);
                OnPropertyChanged("SharedSidHistoryItems");
            }
        }
        #endregion

        #region Validation

        public virtual IDictionary<string, string> Errors
        {
            get
            {
                var errors = new Dictionary<string, string>();
                // File.Exists is false for an empty path, so an unset shared repository is always
                // an error, while the user repository below is optional and checked only when set.
                if (!File.Exists(RepositoryShared))
                {
                    // Each error is keyed under both the stored and the resolved property name so
                    // a binding to either can show it.
                    errors.Add("StoredRepositoryShared", "Invalid Shared repository");
                    errors.Add("RepositoryShared", "Invalid Shared repository");
                }

                if (!string.IsNullOrEmpty(RepositoryUser) && !File.Exists(RepositoryUser))
                {
                    errors.Add("StoredRepositoryUser", "Invalid User repository");
                    errors.Add("RepositoryUser", "Invalid User repository");
                }

                return errors;
            }
        }

        public bool Validate()
        {
            IDictionary<string, string> errors = Errors;
            ValidationOccurred?.Invoke(this, new ValidationArgs(errors));
            // Handlers see the errors before the result is returned; a null dictionary counts as
            // valid.
            return errors == null || errors.Count == 0;
        }

        public event EventHandler<ValidationArgs> ValidationOccurred;
        #endregion

        #region Helpers

        static string NormalisePath(string path)
        {
            // Example on Windows: "data/shared.sid" becomes "data\shared.sid".
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        static void UpdateHistory(List<string> history, string sidFile)
        {
            var normalisedLocalSid = NormalisePath(sidFile);
            // Matching ignores case using the invariant culture, so on Windows an existing
            // "C:\Data\A.sid" blocks adding "c:/data/a.sid" once normalised; new entries go at the
            // end.
            var exists = history.Where(historyItem => historyItem.Equals(normalisedLocalSid, StringComparison.InvariantCultureIgnoreCase)).Any();
            if (!exists)
                history.Add(normalisedLocalSid);
        }

        #endregion
    }
}
